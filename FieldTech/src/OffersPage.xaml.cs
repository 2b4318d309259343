/*
 * Shows a searchable list of offers whose data and behaviour live in an OffersPageViewModel built
 * with this page's navigation stack. The page passes search-text changes to the view model and
 * sets its top-navigation button callbacks each time it appears. While it is visible, it listens
 * over MessagingCenter for the view model's alerts and navigation requests. OnAppearing subscribes
 * and OnDisappearing removes the same six subscriptions, so each Subscribe must keep a matching
 * Unsubscribe with the same generic types and message name.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FieldTech.ViewModel;
using FieldTech.Models;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersPage : ContentPage
    {
        public OffersPage()
        {
            InitializeComponent();

            // The view model gets this page's INavigation so it can push pages itself; the binding
            // below reads ListViewElements from this context.
            BindingContext = new OffersPageViewModel(Navigation);
            ListView.SetBinding(ItemsView.ItemsSourceProperty, "ListViewElements");
            ListView.HasUnevenRows = true;
        }
        #region SEARCH BAR
        /// <summary>
        /// SearchOfferList takes no argument, so the query comes from view model state rather than
        /// from this event.
        /// </summary>
        public void OnTextChangedEvent(object sender, EventArgs e)
        {
            (BindingContext as OffersPageViewModel).SearchOfferList();
        }
        #endregion
        protected override void OnAppearing()
        {
            base.OnAppearing();
            OffersPageViewModel vm = (BindingContext as OffersPageViewModel);

            #region TOPNAV BUTTONS START HERE
            // Each button sets ListViewTopNavButton to its own code (-2, -1 or 0). These handlers
            // are assigned with '=' on every appearance, so each one replaces the last rather than
            // stacking.
            vm.OnButtonAllClicked = delegate (object sender) {
                (BindingContext as OffersPageViewModel).ListViewTopNavButton = -2;
            };

            vm.OnButtonAvailableClicked = delegate (object sender) {
                (BindingContext as OffersPageViewModel).ListViewTopNavButton = -1;
            };

            vm.OnButtonPendingClicked = delegate (object sender) {
                (BindingContext as OffersPageViewModel).ListViewTopNavButton = 0;
            };
            #endregion

            MessagingCenter.Subscribe<OffersPageViewModel, string>(this, "ShowConnectivityAlert", async (sender, arg) =>
            {
                await DisplayAlert("Error", arg, "Close");
            });

            MessagingCenter.Subscribe<OffersPageViewModel, string>(this, "ShowGpsAlert", async (sender, arg) =>
            {
                await DisplayAlert("Error", arg, "Close");
            });

            MessagingCenter.Subscribe<OffersPageViewModel, string>(this, "CfServicesHubError", async (sender, message) =>
            {
                await DisplayAlert("Information", message, "OK");
            });

            MessagingCenter.Subscribe<OffersPageViewModel>(this, "LogOut", async (sender) =>
            {
                await Navigation.PushAsync(new LogoutPage());
            });

            MessagingCenter.Subscribe<OffersPageViewModel, string>(this, "OfferUnable", async (sender, message) =>
            {
                await DisplayAlert("Information", message, "OK");
            });

            MessagingCenter.Subscribe<OffersPageViewModel, OfferModel>(this, "OfferSelected", async (sender, offer) =>
            {
                await Navigation.PushAsync(new OfferDetailPage(offer));
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The page, not the view model, is the sender here, so a receiver must subscribe with
            // OffersPage as its sender type.
            MessagingCenter.Send(this, "OffersPageVMUnsub");
            MessagingCenter.Unsubscribe<OffersPageViewModel, string>(this, "ShowConnectivityAlert");
            MessagingCenter.Unsubscribe<OffersPageViewModel, string>(this, "ShowGpsAlert");
            MessagingCenter.Unsubscribe<OffersPageViewModel, string>(this, "CfServicesHubError");
            MessagingCenter.Unsubscribe<OffersPageViewModel>(this, "LogOut");
            MessagingCenter.Unsubscribe<OffersPageViewModel, string>(this, "OfferUnable");
            MessagingCenter.Unsubscribe<OffersPageViewModel, OfferModel>(this, "OfferSelected");
        }
    }
}
