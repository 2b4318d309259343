/*
 * Shows one offer's details through an OfferDetailViewModel bound as the page's context and opens
 * follow-on pages from it. Accept and Decline push OfferActionPage with the view model's offer id,
 * branch id and a flag. A GPS pin message from the view model pushes OfferMapPage. That
 * subscription lasts only while the page is visible; on leaving, the page broadcasts
 * "ClearSelected" and unsubscribes.
 */
using FieldTech.Models;
using FieldTech.ViewModel;
using System;
using Xamarin.Forms;

namespace FieldTech
{
    public partial class OfferDetailPage : ContentPage
    {
        private OfferModel _offer;

        public OfferDetailPage(OfferModel offer)
        {
            InitializeComponent();
            Offer = offer;
            // The button handlers read offerDetails from this view model, not from the Offer
            // property.
            BindingContext = new OfferDetailViewModel(Offer);
        }

        public OfferModel Offer
        {
            get => _offer;
            set
            {
                _offer = value;
            }
        }

        #region Events
        public async void Accept_Clicked(object sender, EventArgs e)
        {
            // true marks acceptance; Decline_Clicked passes false to the same page.
            await Navigation.PushAsync(new OfferActionPage((BindingContext as OfferDetailViewModel).offerDetails.Id, true, (BindingContext as OfferDetailViewModel).offerDetails.Branchid));
        }

        public async void Decline_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OfferActionPage((BindingContext as OfferDetailViewModel).offerDetails.Id, false, (BindingContext as OfferDetailViewModel).offerDetails.Branchid));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<OfferDetailViewModel, OfferModel>(this, "DetailGpsPinClicked",
                async (sender, offer) =>
                {
                    await Navigation.PushAsync(new OfferMapPage(offer));
                },
                null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Send(this, "ClearSelected");
            // Pairs with the subscribe in OnAppearing, so each appearance starts from one
            // subscription.
            MessagingCenter.Unsubscribe<OfferDetailViewModel, OfferModel>(this, "DetailGpsPinClicked");
        }
        #endregion
    }
}
