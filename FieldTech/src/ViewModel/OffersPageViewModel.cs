/*
 * Drives the offers list page. It loads offers from CfServicesHub for the phone's current
 * location, wraps each one in an OfferCellViewModel, and exposes a filtered copy chosen by a
 * status tab and search text. Two collections are kept: _listViewElements holds every loaded cell,
 * and _filteredListViewElements, which the view sees through ListViewElements, is rebuilt from it
 * by SearchOfferList. Other pages and the view talk to it through MessagingCenter: the constructor
 * subscribes to reload, clear-selection and unsubscribe messages, and the class publishes alerts,
 * errors, the selected offer and the loaded list. Pull-to-refresh goes through RefreshCommand,
 * which toggles IsRefreshing while it runs.
 */
using FieldTech.Bll;
using FieldTech.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech.ViewModel
{
    public class OffersPageViewModel : INotifyPropertyChanged
    {
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor, which sets up commands and subscriptions and
        /// queues the first load; Navigation is assigned afterwards and is used by RetrieveOffers
        /// when a JSON error sends the user to LogoutPage.
        /// </summary>
        public OffersPageViewModel(INavigation nav)
            : this()
        {
            Navigation = nav;
        }

        /// <summary>
        /// Every cell from the last load, unfiltered; only RetrieveOffers refills it, and
        /// SearchOfferList reads from it.
        /// </summary>
        ObservableCollection<OfferCellViewModel> _listViewElements = new ObservableCollection<OfferCellViewModel>();
        /// <summary>
        /// The collection the view sees; SearchOfferList replaces it with a new instance instead of
        /// editing it, so every rebuild must be followed by OnPropertyChanged("ListViewElements").
        /// </summary>
        ObservableCollection<OfferCellViewModel> _filteredListViewElements = new ObservableCollection<OfferCellViewModel>();

        /// <summary>
        /// Raw models from the last load, ordered by descending status; this is what SendOfferList
        /// subscribers receive through Offers.
        /// </summary>
        List<OfferModel> _offers = new List<OfferModel>();

        NetworkAccess _networkAccess;

        private GpsService gpsService = new GpsService();

        string _searchText;
        /// <summary>
        /// Selected status tab: -2 is All, -1 is Available and 0 is Pending; it starts at 0, the
        /// int default.
        /// </summary>
        int _listViewTopNavButton;
        OfferCellViewModel _SelectedItem;

        bool _isRefreshing;

        /// <summary>
        /// Setting the text only raises the change; filtering waits for SearchButtonCommand, a tab
        /// change or a refresh.
        /// </summary>
        public string SearchBarText { get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchBarText");
            }
        }
        public int ListViewTopNavButton
        {
            get { return _listViewTopNavButton; }
            // Every assignment refilters and refreshes the tab colours, even when the value is
            // unchanged.
            set
            {
                _listViewTopNavButton = value;
                TopNavButtonChange();
            }
        }
        /// <summary>
        /// White marks the active tab and grey the rest; each colour property checks one tab value,
        /// so a value other than -2, -1 or 0 leaves all three grey.
        /// </summary>
        public Color ListViewAllColor
        {
            get {

                switch (ListViewTopNavButton)
                {
                    case -2:
                        return Color.FromHex("#FFFFFF");
                    default:
                        return Color.FromHex("#B5B5B5");
                }
            }
        }
        public Color ListViewAvailableColor
        {
            get {

                switch (ListViewTopNavButton)
                {
                    case -1:
                        return Color.FromHex("#FFFFFF");
                    default:
                        return Color.FromHex("#B5B5B5");
                }
            }
        }

        public Color ListViewPendingColor
        {
            get {

                switch (ListViewTopNavButton)
                {
                    case 0:
                        return Color.FromHex("#FFFFFF");
                    default:
                        return Color.FromHex("#B5B5B5");
                }
            }
        }
        public ObservableCollection<OfferCellViewModel> ListViewElements
        {
            get { return _filteredListViewElements; }
        }
        public List<OfferModel> Offers
        {
            get
            {
                // Never null to callers: a null _offers yields a fresh empty list.
                return _offers ?? new List<OfferModel>();
            }
        }

        public OfferCellViewModel ListViewSelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                // Storing a new item publishes OfferSelected inside SetProperty before this change
                // notification; setting null, or the item already selected, sends no
                // OfferSelected.
                if (SetProperty(ref _SelectedItem, value))
                    OnPropertyChanged("ListViewSelectedItem");
            }
        }


        public ICommand SearchButtonCommand { get; private set; }
        public ICommand ButtonAllClickedCommand { get; private set; }
        public ICommand ButtonAvailableClickedCommand { get; private set; }
        public ICommand ButtonPendingClickedCommand { get; private set; }

        /// <summary>
        /// Hooks the view can replace; the defaults are no-ops, so the commands can invoke them
        /// without a null check. Each command runs its hook first and then TopNavButtonChange, so
        /// the refilter sees whatever the hook changed.
        /// </summary>
        public delegate void OnButtonAllClickedDelegate(object sender);
        public OnButtonAllClickedDelegate OnButtonAllClicked {get; set;} = (object sender) => {  return; };
        public delegate void OnButtonAvailableClickedDelegate(object sender);
        public OnButtonAvailableClickedDelegate OnButtonAvailableClicked { get; set; } = (object sender) => { return; };
        public delegate void OnButtonPendingClickedDelegate(object sender);
        public OnButtonPendingClickedDelegate OnButtonPendingClicked { get; set; } = (object sender) => { return; };

        public OffersPageViewModel()
        {
            SearchBarText = string.Empty;

            ButtonAllClickedCommand = new Command(sender =>
            {
                OnButtonAllClicked.Invoke(sender);
                TopNavButtonChange();
            });

            ButtonAvailableClickedCommand = new Command(sender =>
            {
                OnButtonAvailableClicked.Invoke(sender);
                TopNavButtonChange();
            });

            ButtonPendingClickedCommand = new Command(sender =>
            {
                OnButtonPendingClicked.Invoke(sender);
                TopNavButtonChange();
            });

            SearchButtonCommand = new Command(sender =>
            {
                // Search filters the cells already loaded and does not reload from the service.
                SearchOfferList();
            });

            // The first load, at the end, is queued on the UI thread: it runs after the page has appeared
            // and subscribed to its alerts. Every subscriber for this sender type gets the message.
            MessagingCenter.Subscribe<OffersPageViewModel>(this, "RetrieveOffers", async (obj) =>
            {
                // A reload requested by an OffersPageViewModel message keeps refresh=false, so the
                // filtered list is replaced by every cell and the tab and search are not applied.
                await this.RetrieveOffers();
            });

            MessagingCenter.Subscribe<OfferActionPage>(this, "RetrieveOffers", async (obj) =>
            {
                // After an accept or decline from OfferActionPage, this reloads with refresh=true,
                // so the current tab and search text are reapplied before the search text is
                // cleared.
                await this.RetrieveOffers(true);
            });

            MessagingCenter.Subscribe<OfferDetailPage>(this, "ClearSelected", (obj) =>
            {
                // Resetting to null sends no OfferSelected, and it lets the same offer be chosen
                // again later and fire the message.
                ListViewSelectedItem = null;
            });

            MessagingCenter.Subscribe<OffersPage>(this, "OffersPageVMUnsub", (obj) =>
            {
                Disappearing();
            });

            Device.BeginInvokeOnMainThread(async () => await this.RetrieveOffers());


        }


        // publicly used functions
        public void TopNavButtonChange()
        {
            // Refilters first, then raises all three tab colours, since a tab switch can change
            // any of them.
            SearchOfferList();

            OnPropertyChanged("ListViewAllColor");
            OnPropertyChanged("ListViewAvailableColor");
            OnPropertyChanged("ListViewPendingColor");
        }

        public async Task RetrieveOffers(bool refresh = false)
        {
            // Connectivity is checked before anything is cleared, so when offline the previous
            // list stays on screen and only an alert is sent.
            _networkAccess = Connectivity.NetworkAccess;

            if (_networkAccess == NetworkAccess.Unknown || _networkAccess == NetworkAccess.None)
            {
                MessagingCenter.Send(this, "ShowConnectivityAlert", "No internet/network access. Unable to retrieve offers.");
            }
            else
            {
                // Clears the unfiltered cells and the selection before loading; the filtered
                // collection is a separate instance and still holds the old cells until it is
                // rebuilt.
                _listViewElements?.Clear();
                ListViewSelectedItem = null;

                try
                {
                    // A busy popup is pushed only when none is showing, so overlapping calls do
                    // not stack several.
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopupPage());
                    }

                    CfServicesHub cfsh = new CfServicesHub();

                    // Without location permission the method returns here: the finally still pops
                    // the popup, but _listViewElements stays empty, ListViewElements is not raised
                    // again and SendOfferList is not sent.
                    if (!gpsService.HasLocationPermissions())
                    {
                        MessagingCenter.Send<OffersPageViewModel, string>(this, "ShowGpsAlert", "Phone location is disabled or unavailable, please enable to retrieve Offers.");
                        return;
                    }

                    Location location = await gpsService.GetCurrentPosition();

                    List<OfferModel> offers = await cfsh.Offers(location);

                    // Descending order by status string puts Open offers ahead of Accepted ones,
                    // because "Open" sorts after "Accepted".
                    offers = offers.OrderByDescending(o => o.Status).ToList();

                    // _offers is replaced before the null check, so Offers holds exactly what the
                    // service returned, in the new order.
                    _offers = offers;

                    if (!MyExtensions.IsNull(offers))
                    {

                        foreach (var offer in offers)
                        {
                            _listViewElements.Add(new OfferCellViewModel(offer));
                        }
                    }

                    // A refresh keeps the user's tab and search by filtering through
                    // SearchOfferList and then clears the search text; a load with refresh=false
                    // shows every cell whatever the tab.
                    if (refresh)
                    {
                        SearchOfferList();
                        SearchBarText = null;
                    }
                    else
                    {
                        _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements);
                    }
                }
                catch (JsonReaderException)
                {
                    // An unreadable JSON response leads to the logout page, and any other failure
                    // only sends OfferUnable; either way execution continues below, announcing the
                    // list and sending whatever Offers holds.
                    await Navigation.PushAsync(new LogoutPage());
                }
                catch (Exception)
                {
                    MessagingCenter.Send<OffersPageViewModel, string>(this, "OfferUnable", "Unable to refresh list.");
                }
                finally
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        // Pops every popup, not only the one this call pushed.
                        await PopupNavigation.Instance.PopAllAsync();
                    }
                }
                

                OnPropertyChanged("ListViewElements");
                
                // Sent even after a caught failure, in which case Offers is the previous load or
                // an empty list.
                MessagingCenter.Send<OffersPageViewModel, List<OfferModel>>(this, "SendOfferList", Offers);
            }
        }

        public void SearchOfferList()
        {

            // The old collection is emptied before it is replaced, so a view still holding that
            // instance shows no stale rows while the new one is built.
            if (MyExtensions.IsNull(_filteredListViewElements))
            {
                _filteredListViewElements = new ObservableCollection<OfferCellViewModel>();
            }
            else
            {
                _filteredListViewElements.Clear();
            }

            // A null search, as set at the end of a refresh, becomes empty, which also raises
            // SearchBarText.
            if (SearchBarText == null)
            {
                SearchBarText = string.Empty;
            }

            // With no search text the tab alone decides: -1 keeps Available cells, 0 keeps Pending
            // cells, and any other value, including -2, keeps all cells.
            if (SearchBarText == string.Empty)
            {
                if (ListViewTopNavButton == -1)
                {
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements.Where(o => o.vmStatus == "Available"));
                }
                else if (ListViewTopNavButton == 0)
                {
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements.Where(o => o.vmStatus == "Pending"));
                }
                else
                {
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements);
                }
            }
            else
            {
                // Matching is a case-insensitive substring test over address, description, store
                // name, work order number and type, and branch description and number; for
                // example, "elm" matches an address of "12 Elm St".
                if (ListViewTopNavButton == -1)
                {
                    // The Available and Pending tabs also require that status label, so their
                    // searches do not test the status text.
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements.Where(o => (o.vmAddress.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmDescription.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmStoreName.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmWorkOrderNumber.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmWorkOrderType.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmBranchDescription.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmBranchNumber.ToLower().Contains(SearchBarText.ToLower())) && o.vmStatus == "Available"));
                }
                else if (ListViewTopNavButton == 0)
                {
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements.Where(o => (o.vmAddress.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmDescription.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmStoreName.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmWorkOrderNumber.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmWorkOrderType.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmBranchDescription.ToLower().Contains(SearchBarText.ToLower())
                    || o.vmBranchNumber.ToLower().Contains(SearchBarText.ToLower())) && o.vmStatus == "Pending"));
                }
                else
                {
                    // On the All tab the status label is searched too, so typing "pend" finds
                    // every Pending offer.
                    _filteredListViewElements = new ObservableCollection<OfferCellViewModel>(_listViewElements.Where(o => o.vmAddress.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmDescription.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmStatus.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmStoreName.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmWorkOrderNumber.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmWorkOrderType.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmBranchDescription.ToLower().Contains(SearchBarText.ToLower())
                   || o.vmBranchNumber.ToLower().Contains(SearchBarText.ToLower())));
                }
            }

            // Needed because the collection instance was replaced, not modified.
            OnPropertyChanged("ListViewElements");
        }

        /// <summary>
        /// Runs on the page's OffersPageVMUnsub message. After it, this instance's own RetrieveOffers
        /// messages no longer reach it; OfferActionPage's still do, so an accept or decline reloads the list.
        /// </summary>
        public void Disappearing()
        {
            // Each unsubscribe must use the same sender type and message name as the matching
            // subscribe in the constructor.
            MessagingCenter.Unsubscribe<OffersPageViewModel>(this, "RetrieveOffers");
            MessagingCenter.Unsubscribe<OffersPage>(this, "OffersPageVMUnsub");
        }

        /// <summary>
        /// Each change also raises DisableTopNavButtons, which returns the opposite value, so it is
        /// true only while no refresh is running.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
                OnPropertyChanged("DisableTopNavButtons");
            }
        }

        public bool DisableTopNavButtons
        {
            get
            {
                return !_isRefreshing;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of RefreshCommand builds a new Command; IsRefreshing is set first and
                // reset in finally, so it returns to false on every path.
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    try
                    {
                        // Reloads settings and globals before the offers; a position is fetched
                        // only when location permission is granted, and RetrieveOffers checks the
                        // permission again itself.
                        Settings.DownloadAndSetGlobals();

                        if (gpsService.HasLocationPermissions())
                        {
                            await gpsService.GetCurrentPosition();
                        }

                        CfServicesHub cfsh = new CfServicesHub();
                        // refresh=true keeps the current tab and search, then clears the search
                        // text.
                        await this.RetrieveOffers(true);
                    }
                    catch (JsonReaderException)
                    {
                        // Exceptions arrive here only from steps outside RetrieveOffers' own
                        // handlers; a JSON reader error asks subscribers to log out, and anything
                        // else is reported as CfServicesHubError.
                        MessagingCenter.Send<OffersPageViewModel>(this, "LogOut");

                    }
                    catch (Exception)
                    {
                        MessagingCenter.Send<OffersPageViewModel, string>(this, "CfServicesHubError", "Unable to refresh list, no Internet connection detected");
                    }
                    finally
                    {
                        IsRefreshing = false;
                    }
                }
                );
            }
        }



        // Helper Functions

        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // An unchanged value returns false, so ListViewSelectedItem raises no notification and
            // sends no OfferSelected.
            if (Equals(storage, value))
                return false;

            storage = value;

            // propertyName comes from CallerMemberName, so a call from the ListViewSelectedItem
            // setter passes "ListViewSelectedItem" and the selection message goes out as soon as
            // the value is stored.
            if (propertyName == "ListViewSelectedItem")
                ListViewItemSelected();

            return true;
        }

        public void ListViewItemSelected()
        {
            // Deselecting sends nothing; only a real selection publishes its OfferModel.
            if (ListViewSelectedItem == null)
                return;

            MessagingCenter.Send<OffersPageViewModel, OfferModel>(this, "OfferSelected", ListViewSelectedItem.offerModel);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
