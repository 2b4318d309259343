/*
 * Keeps the offer list tab and the map tab in step: on each tab switch, the search text and top
 * navigation button are copied between the list's view model and the map view, with null search
 * text turned into an empty string.
 */
using Xamarin.Forms;
using FieldTech.ViewModel;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferTabbedPage : TabbedPage
    {
        public OfferTabbedPage()
        {
            InitializeComponent();
            Title = "Offers";
        }
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            var listViewModel = (OffersPageViewModel)OfferListView.BindingContext;
            // Tabs are told apart only by title, so a map tab titled anything but "Map" takes the
            // copy-back branch.
            if (CurrentPage.Title == "Map")
            {
                OfferMapView.SearchBarText = listViewModel.SearchBarText == null ? string.Empty : listViewModel.SearchBarText;
                OfferMapView.MapViewTopNavButton = listViewModel.ListViewTopNavButton;
                // Offers flow only from list to map; the other branch copies none back.
                OfferMapView.OffersList = listViewModel.Offers;
            }
            else
            {
                listViewModel.SearchBarText = OfferMapView.SearchBarText == null ? string.Empty : OfferMapView.SearchBarText;
                listViewModel.ListViewTopNavButton = OfferMapView.MapViewTopNavButton;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }

    internal class SearchBarNoCancel : SearchBar
    {
        public SearchBarNoCancel()
        {
        }
    }
}
