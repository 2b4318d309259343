// Stand-in for Xamarin.Forms' Android platform at work: which pages are on the screen, their Appearing and
// Disappearing on every change (main page, push, pop, modal, master/detail, tab), the renderers that the
// Registrar names for them, and the alerts, action sheets and prompts that pages send, held open until answered.
// Popups raise their own lifecycle (the Rg.Plugins.Popup stand-in); here they are only enabled for dialogs.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    static class Host
    {
        static readonly object Subscriber = new object();
        static readonly ConditionalWeakTable<Page, PageRenderer> Renderers = new ConditionalWeakTable<Page, PageRenderer>();
        static List<Page> shown = new List<Page>();
        static bool refreshing;
        static bool again;

        public static Application Application { get; private set; }

        /// <summary>Open dialogs (AlertArguments, ActionSheetArguments, PromptArguments), the newest last.</summary>
        public static readonly List<object> Dialogs = new List<object>();

        /// <summary>Answers given before their dialog opened, for the next dialogs in turn.</summary>
        public static readonly Queue<string> Answers = new Queue<string>();

        public static void Load(Application application)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, arguments) => Open(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, arguments) => Open(arguments));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, arguments) => Open(arguments));
            if (Application != null)
            {
                // The app loaded before is gone from the phone: its pages no longer reach the screen.
                Application.MainPage = new ContentPage();
            }
            Application = application;
            // The pages of an app started before are gone from the screen, as when Android ends its activity.
            shown.ForEach(page => page.SendDisappearing());
            shown = new List<Page>();
            // Its dialogs close with it, so the code awaiting them goes on and ends.
            while (Dialogs.Count > 0)
            {
                Answer(null);
            }
            Answers.Clear();
            application.PropertyChanged += OnPropertyChanged;
            application.ModalPushed += (sender, e) => Refresh();
            application.ModalPopped += (sender, e) => Refresh();
            PopupNavigation.Instance.PopAllAsync(false);
            Refresh();
        }

        /// <summary>The page at the root of the screen: the top modal page, or else the main page.</summary>
        public static Page Root
        {
            get
            {
                var modalStack = Application?.MainPage?.Navigation.ModalStack;
                return modalStack?.Count > 0 ? modalStack[modalStack.Count - 1] : Application?.MainPage;
            }
        }

        static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MainPage" || e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "IsPresented")
            {
                Refresh();
            }
        }

        /// <summary>Brings the pages' lifecycle up to what the screen now shows; called on every change and after every piece of UI work.</summary>
        public static void Refresh()
        {
            if (Application == null)
            {
                return;
            }
            if (refreshing)
            {
                again = true;
                return;
            }
            refreshing = true;
            try
            {
                do
                {
                    again = false;
                    var now = new List<Page>();
                    Collect(Root, now);
                    foreach (var popup in PopupNavigation.Instance.PopupStack)
                    {
                        popup.IsPlatformEnabled = true;
                    }
                    var gone = shown.Except(now).ToList();
                    var come = now.Except(shown).ToList();
                    shown = now;
                    foreach (var page in gone)
                    {
                        page.SendDisappearing();
                    }
                    foreach (var page in come)
                    {
                        page.IsPlatformEnabled = true;
                        if (!Renderers.TryGetValue(page, out _) && Registrar.Registered.GetHandlerForObject<PageRenderer>(page) is PageRenderer renderer)
                        {
                            Renderers.Add(page, renderer);
                            renderer.SetElement(page);
                        }
                    }
                    foreach (var page in come)
                    {
                        page.SendAppearing();
                    }
                }
                while (again);
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>The page and the pages it shows: a navigation page's or tabbed page's current page, a master/detail page's master and detail.</summary>
        static void Collect(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            page.PropertyChanged -= OnPropertyChanged;
            page.PropertyChanged += OnPropertyChanged;
            if (page is IPageContainer<Page> container)
            {
                Collect(container.CurrentPage, pages);
            }
            if (page is MasterDetailPage masterDetail)
            {
                Collect(masterDetail.Master, pages);
                Collect(masterDetail.Detail, pages);
            }
        }

        static void Open(object dialog)
        {
            Dialogs.Add(dialog);
            Phone.Log.WriteLine(Describe(dialog));
            if (Answers.Count > 0)
            {
                try
                {
                    Answer(Answers.Dequeue());
                }
                catch (System.InvalidOperationException exception)
                {
                    Phone.Log.WriteLine("[answer] " + exception.Message);
                }
            }
        }

        public static string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"[dialog] Alert: {alert.Title} / {alert.Message}{Buttons(alert.Accept, alert.Cancel)}";
                case ActionSheetArguments sheet:
                    return $"[dialog] Sheet: {sheet.Title}{Buttons(sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray())}";
                case PromptArguments prompt:
                    return $"[dialog] Prompt: {prompt.Title} / {prompt.Message}{Buttons(prompt.Accept, prompt.Cancel)} <{prompt.InitialValue ?? prompt.Placeholder}>";
            }
            return null;
        }

        static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => b != null).Select(b => $" [{b}]"));

        /// <summary>
        /// Answers the newest open dialog with one of its buttons (a prompt: its Cancel, its Accept for the initial
        /// value, or else the text entered), or keeps the answer for the next dialog if none is open.
        /// null dismisses the dialog, as the back button does.
        /// </summary>
        public static void Answer(string button)
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog == null)
            {
                Answers.Enqueue(button);
                Phone.Log.WriteLine($"[answer] {button} (kept for the next dialog)");
                return;
            }
            switch (dialog)
            {
                case AlertArguments alert when button == null || button == alert.Accept || button == alert.Cancel:
                    Dialogs.Remove(dialog);
                    Phone.Log.WriteLine($"[answer] {button}");
                    alert.SetResult(button != null && button == alert.Accept);
                    break;
                case ActionSheetArguments sheet when button == null || button == sheet.Cancel || button == sheet.Destruction || sheet.Buttons.Contains(button):
                    Dialogs.Remove(dialog);
                    Phone.Log.WriteLine($"[answer] {button}");
                    sheet.SetResult(button);
                    break;
                case PromptArguments prompt:
                    Dialogs.Remove(dialog);
                    Phone.Log.WriteLine($"[answer] {button}");
                    prompt.SetResult(button == prompt.Cancel ? null : button == prompt.Accept ? prompt.InitialValue ?? "" : button);
                    break;
                default:
                    throw new System.InvalidOperationException($"the dialog has no button \"{button}\"");
            }
        }
    }
}
