// Stand-in for Syncfusion.Xamarin.SfListView's SfListView: it holds its items, builds a row per item through its
// ItemGenerator (the row gets the ItemTemplate's content as its child), keeps the selection, and raises
// SelectionChanging then SelectionChanged when a row is picked (SelectRow); with no screen, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { Height }

    public enum ItemType { Item }

    public class GridLayout
    {
        public int SpanCount { get; set; }
    }

    /// <summary>A row of the list: a grid that holds the item template's content.</summary>
    public class ListViewItem : Grid
    {
    }

    public class ItemGenerator
    {
        readonly SfListView listView;

        public ItemGenerator(SfListView listView)
        {
            this.listView = listView;
        }

        protected virtual ListViewItem OnCreateListViewItem(int itemIndex, ItemType type, object data = null) => new ListViewItem();

        internal ListViewItem CreateListViewItem(int itemIndex, ItemType type, object data) => OnCreateListViewItem(itemIndex, type, data);
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
        internal ItemSelectionChangingEventArgs(IList<object> addedItems)
        {
            AddedItems = addedItems;
        }

        public IList<object> AddedItems { get; }
        public bool Cancel { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    public class SfListView : View
    {
        readonly List<ListViewItem> rows = new List<ListViewItem>();
        object itemsSource;

        public AutoFitMode AutoFitMode { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public ItemGenerator ItemGenerator { get; set; }

        public GridLayout LayoutManager { get; set; }

        public object ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged oldItems)
                    oldItems.CollectionChanged -= OnItemsChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newItems)
                    newItems.CollectionChanged += OnItemsChanged;
                ForceLayout();
            }
        }

        public object SelectedItem { get; set; }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ForceLayout();

        /// <summary>Builds the rows anew, one per item, each bound to its item.</summary>
        public void ForceLayout()
        {
            foreach (var row in rows)
                row.Parent = null;
            rows.Clear();
            var generator = ItemGenerator ?? new ItemGenerator(this);
            int index = 0;
            foreach (var item in (itemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var row = generator.CreateListViewItem(index++, ItemType.Item, item);
                row.Parent = this;
                row.BindingContext = item;
                if (ItemTemplate?.CreateContent() is View content)
                    row.Children.Add(content);
                rows.Add(row);
            }
        }

        /// <summary>
        /// What a tap on row index does: SelectionChanging, which may cancel it; then the item becomes the selection
        /// and SelectionChanged follows.
        /// </summary>
        public void SelectRow(int index)
        {
            var item = ((IEnumerable)itemsSource).Cast<object>().ElementAt(index);
            var changing = new ItemSelectionChangingEventArgs(new List<object> { item });
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel)
                return;
            SelectedItems.Clear();
            SelectedItems.Add(item);
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }
    }
}
