/*
 * Backs the confirm screen for accepting or declining one offer. The constructor fixes whether Yes
 * means accept or decline and picks the prompt text. YesAction, NoAction and ErrorAction report
 * their outcome only through MessagingCenter messages, with this instance as the sender. YesAction
 * checks connectivity, then shows a busy popup while CfServicesHub accepts or declines the offer
 * using OfferId, Note and BranchId, and removes the popup afterwards. Note and BranchId are read
 * only when YesAction calls the service, so they must be set before it runs.
 */
using FieldTech.Bll;
using Rg.Plugins.Popup.Services;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech.ViewModel
{
    public class OfferActionViewModel : INotifyPropertyChanged
    {
        readonly string acceptActionText = "Are you sure you want to ACCEPT this offer?";
        readonly string declineActionText = " Are you sure you want to DECLINE this offer?";

        /// <summary>
        /// Chosen once in the constructor; YesAction reads it to pick AcceptOffer or DeclineOffer.
        /// </summary>
        bool isAcceptAction = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public string OfferId { get; set; }
        public string Note { get; set; }
        public string BranchId { get; set; }

        public string ActionLabel { get; private set; }

        [Xamarin.Forms.TypeConverter(typeof(FontSizeConverter))]
        public double ActionLabelFontSize { get; private set; }

        public string EditPlaceholder { get; private set; } = "Enter Comments";

        public string CommentsLabel { get; private set; } = "Affiliate Comments";

        public double CommentsLabelFontSize { get; private set; } = 16;

        public OfferActionViewModel(string offerId, bool isAccept)
        {
            isAcceptAction = isAccept;

            OfferId = offerId;

            ActionLabelFontSize = 28;

            ActionLabel = isAcceptAction ? acceptActionText : declineActionText;
        }

        /// <summary>
        /// The two-argument constructor leaves BranchId null, and the service call receives that
        /// null unless BranchId is assigned later.
        /// </summary>
        public OfferActionViewModel(string offerId, bool isAccept, string branchId)
            : this(offerId, isAccept)
        {
            BranchId = branchId;
        }

        public async Task YesAction()
        {
            var networkAccess = Connectivity.NetworkAccess;
            // Unknown counts as offline, just like None; the method returns before any popup or
            // service call, so no YesButtonReturn is sent.
            if (networkAccess == NetworkAccess.Unknown || networkAccess == NetworkAccess.None)
            {
                MessagingCenter.Send(this, "ShowConnectivityAlert", "No internet/network access. Unable to retrieve offers.");
                return;
            }
            else
            {
                CfServicesHub serviceClient = new CfServicesHub();

                string result = string.Empty;

                // A WebException becomes an OfferActionError message; any other exception still
                // runs the finally block and then propagates to the caller.
                try
                {
                    await PopupNavigation.Instance.PushAsync(new PopupPage());

                    if (isAcceptAction)
                    {
                        result = await serviceClient.AcceptOffer(OfferId, Note, BranchId);
                    }
                    else
                    {
                        result = await serviceClient.DeclineOffer(OfferId, Note, BranchId);
                    }
                }
                catch (WebException wEx)
                {
                    MessagingCenter.Send(this, "OfferActionError", wEx.Message);
                    return;
                }
                finally
                {
                    // The finally runs after the catch has sent its error, so the popup closes on
                    // every path; the count check avoids popping an empty stack.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                }

                // The service reports failure in its result text: any result containing "Error" in
                // any letter case, for example "Server error", is forwarded as OfferActionError
                // instead of YesButtonReturn.
                if (result.Contains("Error", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    MessagingCenter.Send(this, "OfferActionError", result);
                    return;
                }
            }

            // Reached only on success, because the offline, WebException and error-text paths all
            // return before it.
            MessagingCenter.Send(this, "YesButtonReturn");
        }

        public void NoAction()
        {
            // user hit No on decline page
            MessagingCenter.Send(this, "NoButtonReturn");
        }

        public void ErrorAction(string error)
        {
            MessagingCenter.Send(this, "OfferActionError", error);
        }
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
