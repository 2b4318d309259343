/*
 * Confirms accepting or declining an offer. The buttons call the OfferActionViewModel, and the
 * view model replies through MessagingCenter messages that the page listens to only while it is
 * shown. A Yes reply sends "RetrieveOffers" and returns to the navigation root. A No reply pops
 * just this page. Failures from YesAction go back to the view model's ErrorAction, which can
 * answer with "OfferActionError".
 */
using FieldTech.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferActionPage : ContentPage
    {
        /// <summary>
        /// Asks to confirm accepting (isAccept) or declining the offer, with an optional note.
        /// </summary>
        public OfferActionPage(string offerId, bool isAccept, string branchId)
        {
            InitializeComponent();
            BindingContext = new OfferActionViewModel(offerId, isAccept, branchId);
        }

        public async void Yes_Clicked(object sender, EventArgs e)
        {
            OfferActionViewModel vm = BindingContext as OfferActionViewModel;
            try
            {
                // Caught here because an exception left in an async void handler has no caller to
                // await it.
                await vm.YesAction();
            }
            catch (Exception ex)
            {
                vm.ErrorAction(ex.Message);
            }
        }

        public void No_Clicked(object sender, EventArgs e)
        {
            (BindingContext as OfferActionViewModel).NoAction();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Done: the offer list reloads and the user goes back to it.
            MessagingCenter.Subscribe<OfferActionViewModel>(this, "YesButtonReturn", async (sender) =>
            {
                // Sent with this page as the sender, so a subscriber must subscribe with
                // OfferActionPage as the sender type to receive it.
                MessagingCenter.Send(this, "RetrieveOffers");
                await Navigation.PopToRootAsync();
            });
            MessagingCenter.Subscribe<OfferActionViewModel>(this, "NoButtonReturn", async (sender) =>
            {
                await Navigation.PopAsync();
            });
            MessagingCenter.Subscribe<OfferActionViewModel, string>(this, "OfferActionError", async (sender, message) =>
            {
                await DisplayAlert("Error", message, "OK");
            });
            MessagingCenter.Subscribe<OfferActionViewModel, string>(this, "ShowConnectivityAlert", async (sender, message) =>
            {
                await DisplayAlert("Error", message, "Close");
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Each Unsubscribe must name the same sender and argument types as its Subscribe, or
            // it removes nothing. Removing them here keeps replies that arrive while another page
            // is on top from reaching this one.
            MessagingCenter.Unsubscribe<OfferActionViewModel>(this, "YesButtonReturn");
            MessagingCenter.Unsubscribe<OfferActionViewModel>(this, "NoButtonReturn");
            MessagingCenter.Unsubscribe<OfferActionViewModel, string>(this, "OfferActionError");
            MessagingCenter.Unsubscribe<OfferActionViewModel, string>(this, "ShowConnectivityAlert");
        }
    }
}
