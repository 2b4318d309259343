/*
 * Holds the details of one offer for the detail page and decides at construction which parts of
 * the page to show. The OfferModel constructor parses the service level and marks the offer
 * accepted when its status is Accepted. It then reads current network access to choose between
 * action buttons and an internet error. It also reads the canseealloffers user claim to decide
 * whether the branch fields are filled. None of these values raise PropertyChanged or are
 * recomputed later, so a later change in connectivity or claims is not reflected. Tapping the GPS
 * pin only publishes a message carrying the offer.
 */
using FieldTech.Bll;
using FieldTech.Models;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech.ViewModel
{
    public class OfferDetailViewModel : INotifyPropertyChanged
    {
        public INavigation Navigation { get; set; }
        /// <summary>
        /// This constructor only stores the navigation; it sets no offer state and creates no GPS
        /// command.
        /// </summary>
        public OfferDetailViewModel(INavigation nav)
        {
            Navigation = nav;
        }

        public OfferModel offerDetails;

        int priority;
        bool offerAccepted;
        bool buttonsVisible;
        bool internetErrorIsVisible;

        NetworkAccess _networkAccess;

        bool _canSeeAllOffers;
        readonly string _branchNumber;
        readonly string _branchDescription;

        public ICommand OnGpsPinClickedCommand { get; private set; }

        public bool CanSeeAllOffers
        {
            get { return _canSeeAllOffers; }
            set { _canSeeAllOffers = value; }
        }

        public string vmBranchNumber
        {
            get { return _branchNumber; }
        }
        public string vmBranchDescription
        {
            get { return _branchDescription; }
        }
        public string vmAffiliateId
        {
            get { return offerDetails.Branchid; }
        }
        public bool vmOfferAccepted
        {
            get { return offerAccepted; }
        }
        /// <summary>
        /// Inverse of vmOfferAccepted, for bindings that show content only while the offer is not
        /// yet accepted.
        /// </summary>
        public bool vmAcceptedHide
        {
            get { return !offerAccepted; }
        }
        public bool vmButtonIsVisible
        {
            get { return buttonsVisible; }
            set { buttonsVisible = value; }
        }
        public bool vmInternetErrorIsVisible
        {
            get { return internetErrorIsVisible; }
        }

        public string vmStatus
        {
            get {
                switch (offerDetails.Status)
                {
                    case "Open":
                        return "Available";
                    case "Accepted":
                        return "Pending";
                    default:
                        return offerDetails.Status;
                }
            }
        }
        public string vmStoreName
        {
            get { return offerDetails.StoreName; }
        }
        public string vmAddress
        {
            get { return offerDetails.Address; }
        }
        /// <summary>
        /// Same icon mapping as the list cell: 1, 2, 3 and 6 have icons, and anything else,
        /// including 0 for a missing level, gets the transparent image.
        /// </summary>
        public string vmPriority
        {
            get {
                
                switch (priority)
                {
                    case 1:
                        return "sla_1.svg";
                    case 2:
                        return "sla_2.svg";
                    case 3:
                        return "sla_3.svg";
                    case 6:
                        return "sla_6.svg";
                    default:
                        return "sla_transparent.png";
                }
            }
        }
        public string vmWorkOrderType
        {
            get { return offerDetails.WorkOrderType; }
        }
        public string vmExpirationDate
        {
            get { return offerDetails.ExpirationDate; }
        }
        public string vmWorkOrderNumber
        {
            get { return offerDetails.WorkOrderNumber; }
        }
        public string vmDeadlineDate
        {
            get { return offerDetails.DeadlineDate; }
        }
        public string vmDescription
        {
            get { return offerDetails.Description; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public OfferDetailViewModel(OfferModel offer)
        {

            offerDetails = offer;
            priority = offerDetails.ServiceLevel == null || offerDetails.ServiceLevel == string.Empty ? 0 : int.Parse(offerDetails.ServiceLevel);

            offerAccepted = offerDetails.Status == "Accepted";

            _networkAccess = Connectivity.NetworkAccess;

            // Offline, the buttons are always hidden and the internet error shows only for an
            // offer not yet accepted; online, the error is hidden and the buttons show only for an
            // offer not yet accepted. For example, an Open offer shows the error and no buttons
            // when offline, but shows buttons when online.
            if (_networkAccess == NetworkAccess.Unknown || _networkAccess == NetworkAccess.None)
            {
                if (offerAccepted)
                {
                    internetErrorIsVisible = false;
                }
                else
                {
                    internetErrorIsVisible = true;
                }
                vmButtonIsVisible = false;
            }
            else
            {
                internetErrorIsVisible = false;
                buttonsVisible = !vmOfferAccepted;
            }

            // A missing claim means false; when the claim is present, its value goes through
            // Convert.ToBoolean.
            CanSeeAllOffers = Globals.UserClaims.ContainsKey("canseealloffers") ? Convert.ToBoolean(Globals.UserClaims["canseealloffers"]) : false;
           
            // Branch number and description are exposed only to users with the claim, and other
            // users see empty strings; the fields are readonly, so this is fixed at construction.
            if (CanSeeAllOffers)
            {
                _branchNumber = offerDetails.Branchnumber;
                _branchDescription = offerDetails.Branchdescription;
            }
            else
            {
                _branchNumber = string.Empty;
                _branchDescription = string.Empty;
            }

            // The command ignores its parameter and sends the whole OfferModel, so a subscriber
            // receives the full offer, not just the pin.
            OnGpsPinClickedCommand = new Command(sender =>
            {
                MessagingCenter.Send(this, "DetailGpsPinClicked", offerDetails);
            });
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
