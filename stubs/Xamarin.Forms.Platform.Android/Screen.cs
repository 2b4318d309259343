// Stand-in for what the phone's screen shows and what a finger does on it: the page on top (a popup over a modal
// over the main page, the open master menu over the detail, the current tab or pushed page) read as text, one
// element a line, and the controls on it tapped, typed into, picked or drawn on. Used on the UI thread only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    sealed class Screen
    {
        sealed class Control
        {
            public string[] Keys;
            public Element Element;
            public Action Tap;
        }

        readonly List<string> lines = new List<string>();
        readonly List<Control> controls = new List<Control>();
        readonly List<Action> rows = new List<Action>();
        readonly Dictionary<Cell, Action> cells = new Dictionary<Cell, Action>();
        List<string> rowTexts;
        Element pad;

        public Screen()
        {
            var root = Host.Root;
            if (root == null)
            {
                lines.Add("== no app ==");
                return;
            }
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                lines.Add($"== under the popup: {Read(root, "Page", false)} ==");
                Read(popups[popups.Count - 1], "Popup", true);
            }
            else
            {
                Read(root, root == Host.Application.MainPage ? "Page" : "Modal", true);
            }
            var dialog = Host.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                lines.Add(Host.Describe(dialog));
            }
        }

        public string Text => string.Join(Environment.NewLine, lines);

        /// <summary>
        /// Reads down to the page that the containers show (the open menu or the detail, the current tab or pushed
        /// page), with the menu button, tabs and toolbar items on the way; lists the page's content if asked.
        /// </summary>
        string Read(Page page, string kind, bool content)
        {
            int at = lines.Count;
            var toolbarItems = new List<ToolbarItem>();
            for (Page next = page; next != null;)
            {
                page = next;
                next = (page as IPageContainer<Page>)?.CurrentPage;
                toolbarItems.AddRange(page.ToolbarItems);
                if (page is MasterDetailPage masterDetail && masterDetail.IsPresented)
                {
                    kind = "Menu";
                    next = masterDetail.Master;
                }
                else if (page is MasterDetailPage closed)
                {
                    Add($"[menu] {closed.Master.Title}", closed, () => closed.IsPresented = true, "menu", closed.Master.Title);
                    next = closed.Detail;
                }
                else if (page is TabbedPage tabs)
                {
                    foreach (var tab in tabs.Children)
                    {
                        Add($"[tab] {tab.Title}{(tab == tabs.CurrentPage ? " *" : "")}", tab, () => tabs.CurrentPage = tab, tab.Title);
                    }
                }
            }
            string header = $"{kind}: {page.GetType().Name} \"{page.Title}\"";
            if (!content)
            {
                lines.RemoveRange(at, lines.Count - at);
                controls.Clear();
                return header;
            }
            lines.Insert(at, $"== {header} ==");
            foreach (var item in toolbarItems)
            {
                Add($"[toolbar] {item.Text}", item, ((IMenuItemController)item).Activate, item.Text);
            }
            Visit(page);
            return header;
        }

        void Add(string line, Element element, Action tap, params string[] keys)
        {
            controls.Add(new Control { Keys = keys.Append(element.StyleId).Where(key => !string.IsNullOrEmpty(key)).Select(key => key.Trim()).ToArray(), Element = element, Tap = tap });
            if (rowTexts == null)
            {
                lines.Add(line);
            }
            else if (!string.IsNullOrEmpty(keys.FirstOrDefault()))
            {
                rowTexts.Add(keys[0]);
            }
        }

        static string Named(Element element) =>
            (string.IsNullOrEmpty(element.StyleId) ? "" : $" ({element.StyleId})") + (element is VisualElement { IsEnabled: false } ? " [disabled]" : "");

        void Input(string kind, string placeholder, string value, View input)
        {
            string key = input.StyleId ?? placeholder ?? kind;
            Add($"[{kind}] {key} = {(string.IsNullOrEmpty(value) && placeholder != null ? $"<{placeholder}>" : value)}", input, null, key, kind, placeholder);
        }

        void Visit(Element element)
        {
            // A view in a grid row collapsed to height 0 is not seen either.
            if (element is VisualElement { IsVisible: false } || element.Parent is Grid grid && Grid.GetRow(element) < grid.RowDefinitions.Count
                && grid.RowDefinitions[Grid.GetRow(element)].Height.Equals(new GridLength(0)))
            {
                return;
            }
            switch (element)
            {
                case Button button:
                    Add($"[button] {button.Text}{Named(button)}", button, ((IButtonController)button).SendClicked, button.Text);
                    return;
                case ImageButton imageButton:
                    string image = SourceText(imageButton.Source);
                    Add($"[button] {image}{Named(imageButton)}", imageButton, ((IButtonController)imageButton).SendClicked, image);
                    return;
                case Label label:
                    string text = label.FormattedText?.ToString() ?? label.Text;
                    Add($"[{(Tappable(label) == null ? "label" : "link")}] {text}{Named(label)}", label, null, text);
                    return;
                case Entry entry:
                    Input("entry", entry.Placeholder, entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text, entry);
                    return;
                case Editor editor:
                    Input("editor", editor.Placeholder, editor.Text, editor);
                    return;
                case SearchBar searchBar:
                    Input("search", searchBar.Placeholder, searchBar.Text, searchBar);
                    return;
                case Picker picker:
                    Input("picker", picker.Title, $"{picker.SelectedItem} {{{string.Join("|", picker.Items)}}}", picker);
                    return;
                case DatePicker datePicker:
                    Input("date", null, datePicker.Date.ToString("yyyy-MM-dd"), datePicker);
                    return;
                case TimePicker timePicker:
                    Input("time", null, timePicker.Time.ToString(@"hh\:mm"), timePicker);
                    return;
                case Slider slider:
                    Input("slider", null, slider.Value.ToString(CultureInfo.InvariantCulture), slider);
                    return;
                case WebView webView:
                    // A web view is not drawn here. It only adds a line with its URL, where
                    // Android would render the page inside the view.
                    lines.Add($"[phone] open {(webView.Source as UrlWebViewSource)?.Url}");
                    return;
                case ListView listView:
                    if (listView.IsPullToRefreshEnabled)
                    {
                        Add("[pull] refresh", listView, ((IListViewController)listView).SendRefreshing, "refresh");
                    }
                    var templatedItems = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    for (int index = 0; index < templatedItems.Count; index++)
                    {
                        var cell = templatedItems[index];
                        int row = index;
                        Row(cell, () => listView.NotifyRowTapped(row, cell));
                    }
                    return;
            }
            var itemsSource = element.GetType().GetProperty("ItemsSource");
            var selectedItem = element.GetType().GetProperty("SelectedItem");
            if (itemsSource != null && selectedItem != null && element is View)
            {
                // A list view of another package: its items, picked by a tap on the row where it has one, else by selecting them.
                var selectRow = element.GetType().GetMethod("SelectRow", new[] { typeof(int) });
                int index = 0;
                foreach (var item in (itemsSource.GetValue(element) as IEnumerable ?? new object[0]).Cast<object>())
                {
                    object[] row = { index++ };
                    Row(null, selectRow != null ? () => selectRow.Invoke(element, row) : () => selectedItem.SetValue(element, item), ItemText(item));
                }
                return;
            }
            if (Property(element, "Pins") is IEnumerable pins && element is View)
            {
                // A map of another package: its pins, each with its label and icon, tapped as a finger taps a pin.
                foreach (var pin in pins.Cast<object>().ToList())
                {
                    string label = (string)Property(pin, "Label");
                    Add($"[pin] {label} | {Property(Property(pin, "Icon"), "BundleName")}", element, () => element.GetType().GetMethod("SendPinClicked").Invoke(element, new[] { pin }), label);
                }
                return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !HasText(view))
            {
                var shown = view is ContentView { Content: View content } ? content : view;
                string source = SourceText(shown.GetType().GetProperty("Source")?.GetValue(shown));
                Add($"[tap] {source}{Named(view)}", view, null, source);
            }
            else if (element is View && Property(element, "Source") is ImageSource picture)
            {
                string source = SourceText(picture);
                Add($"[image] {source}{Named(element)}", element, null, source);
            }
            if (element.GetType().GetMethod("DrawStroke") != null)
            {
                // A drawing pad of another package (the image editor): what a stroke drawn on the screen draws on.
                pad ??= element;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Visit(child);
            }
        }

        void Row(Cell cell, Action tap, params string[] texts)
        {
            rows.Add(tap);
            rowTexts = texts.ToList();
            if (cell is ViewCell viewCell)
            {
                cells[cell] = tap;
                Visit(viewCell.View);
            }
            lines.Add($"[row {rows.Count - 1}] {string.Join(" | ", rowTexts.Where(text => !string.IsNullOrEmpty(text)))}");
            rowTexts = null;
        }

        static bool HasText(Element element) =>
            element is Label || element is Button || ((IElementController)element).LogicalChildren.Any(HasText);

        static object Property(object owner, string name) => owner?.GetType().GetProperty(name)?.GetValue(owner);

        static string SourceText(object source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source?.ToString();

        static string ItemText(object item) =>
            item.GetType().GetMethod("ToString", System.Type.EmptyTypes).DeclaringType != typeof(object) ? item.ToString() :
            string.Join(" | ", item.GetType().GetProperties().Select(property => property.GetValue(item)).Select(value => value is ImageSource source ? SourceText(source) : value as string));

        /// <summary>The view nearest the element, itself or a view around it, that has a tap gesture.</summary>
        static View Tappable(Element element)
        {
            for (; element != null && !(element is Page) && !(element is Cell); element = element.Parent)
            {
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    return view;
                }
            }
            return null;
        }

        Control Find(string target, Func<Element, bool> fits)
        {
            var fitting = controls.Where(control => fits(control.Element)).ToList();
            return fitting.FirstOrDefault(control => control.Keys.Contains(target))
                ?? fitting.FirstOrDefault(control => control.Keys.Contains(target, StringComparer.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException($"nothing called \"{target}\" on the screen");
        }

        /// <summary>Taps the control whose text or name is the target: a button, toolbar item, tab or menu button,
        /// or else the view with a tap gesture or the list row that holds it.</summary>
        public void Tap(string target)
        {
            var control = Find(target, element => true);
            if (control.Tap != null)
            {
                control.Tap();
                return;
            }
            var view = Tappable(control.Element);
            if (view != null)
            {
                foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    gesture.SendTapped(view);
                }
                return;
            }
            for (var element = control.Element; element != null; element = element.Parent)
            {
                if (element is Cell cell && cells.TryGetValue(cell, out var row))
                {
                    row();
                    return;
                }
            }
            throw new InvalidOperationException($"\"{target}\" does nothing when tapped");
        }

        /// <summary>Types the text into the entry, editor or search bar (then presses search), or picks it in a picker, date picker or slider.</summary>
        public void Type(string target, string text)
        {
            // No IsEnabled check is made here, so text still reaches a disabled entry, editor,
            // picker, date picker, time picker or slider. A finger on an Android phone could not
            // change any of these.
            var element = Find(target, candidate => candidate is InputView || candidate is Picker || candidate is DatePicker || candidate is TimePicker || candidate is Slider).Element;
            switch (element)
            {
                case SearchBar searchBar:
                    searchBar.Text = text;
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    break;
                case InputView input:
                    input.Text = text;
                    break;
                case Picker picker:
                    picker.SelectedIndex = picker.Items.IndexOf(text) >= 0 ? picker.Items.IndexOf(text) : throw new InvalidOperationException($"the picker has no \"{text}\"");
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
            }
        }

        /// <summary>Taps list row n, counting the rows of every list on the screen in order.</summary>
        public void Row(int n)
        {
            if (n < 0 || n >= rows.Count)
            {
                throw new InvalidOperationException($"there is no row {n}");
            }
            rows[n]();
        }

        /// <summary>Draws a stroke through the points across the image editor on the screen, as a finger does.</summary>
        public void Draw(Point[] points) =>
            (pad ?? throw new InvalidOperationException("nothing to draw on on the screen")).GetType().GetMethod("DrawStroke").Invoke(pad, new object[] { points });
    }
}
