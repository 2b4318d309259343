// Stand-in for Syncfusion.Xamarin.SfRotator's SfRotator: it holds its items and shows the one at SelectedIndex as its
// content, a view made from ItemTemplate and bound to that item.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public class SfRotator : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfRotator),
            propertyChanged: (bindable, oldValue, newValue) => ((SfRotator)bindable).ShowSelectedItem());

        DataTemplate itemTemplate;
        int selectedIndex;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                ShowSelectedItem();
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                ShowSelectedItem();
            }
        }

        /// <summary>Swiping between items; the app turns it off and moves with its own buttons.</summary>
        public bool EnableSwiping { get; set; } = true;

        void ShowSelectedItem()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(selectedIndex);
            if (item == null || itemTemplate == null)
            {
                Content = null;
                return;
            }
            var view = (View)itemTemplate.CreateContent();
            view.BindingContext = item;
            Content = view;
        }
    }
}
