/*
 * Keeps the work order list page's data: every stored work order becomes a cell, the cells are
 * sorted by distance from a reference point, and then the cells matching the selected status
 * button and search text are copied into the collection the page binds to. Pull to refresh
 * downloads settings and the work orders near the phone's current position, then replaces the
 * stored table before reloading the cells. ClearAndReloadListViewElements reads from that store,
 * so it has to run after the table is replaced. The page hears about alerts, survey downloads,
 * logout and the chosen work order through MessagingCenter messages sent from here, and its button
 * handlers are reached through the delegate properties it assigns.
 */
using FieldTech.Bll;
using FieldTech.Dal;
using FieldTech.Models;
using FieldTech.Tables;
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
    /// <summary>
    /// Backs the work order list page. _listViewElements holds a cell for every stored work order,
    /// and ListViewElements holds the cells shown for the selected filter button and search text.
    /// </summary>
    public class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The master list of cells. Reload and sort both swap in a new list instead of changing
        /// this one, and ListViewElements is refilled with these same cell objects.
        /// </summary>
        List<WorkOrderCellViewModel> _listViewElements = new List<WorkOrderCellViewModel>();

        /// <summary>
        /// Gives the last known location when the list is reloaded and the current position when
        /// the list is refreshed.
        /// </summary>
        private GpsService gpsService = new GpsService();

        /// <summary>
        /// Setting the search text does not refilter anything by itself. The text is applied only
        /// when SearchWorkOrderList runs, for example from SearchButtonCommand or when the filter
        /// button changes.
        /// </summary>
        string _searchText;
        /// <summary>
        /// Starts at -1, so the All button is selected and drawn white when the page first opens.
        /// </summary>
        int _listViewSelectedFilterButton = -1;
        WorkOrderCellViewModel _SelectedItem;
        bool _isRefreshing;

        public delegate void OnButtonAllClickedDelegate(object sender);
        public delegate void OnButtonOpenClickedDelegate(object sender);
        public delegate void OnButtonCompletedClickedDelegate(object sender);
        public delegate void OnButtonOnSiteClickedDelegate(object sender);
        public delegate void OnWorkOrderCheckInDelegate(WorkOrderTable wo);
        public delegate void OnWorkOrderCheckOutDelegate(WorkOrderTable wo);

        /// <summary>
        /// The page assigns these in OnAppearing; the no-op defaults cover a tap before that.
        /// </summary>
        public OnButtonAllClickedDelegate OnButtonAllClicked { get; set; } = (object sender) => { return; };
        public OnButtonOpenClickedDelegate OnButtonOpenClicked { get; set; } = (object sender) => { return; };
        public OnButtonCompletedClickedDelegate OnButtonCompletedClicked { get; set; } = (object sender) => { return; };
        public OnButtonOnSiteClickedDelegate OnButtonOnSiteClicked { get; set; } = (object sender) => { return; };
        public OnWorkOrderCheckInDelegate OnWorkOrderCheckIn { get; set; } = (WorkOrderTable wo) => { return; };
        public OnWorkOrderCheckOutDelegate OnWorkOrderCheckOut { get; set; } = (WorkOrderTable wo) => { return; };

        public ICommand SearchButtonCommand { get; private set; }
        public ICommand ButtonAllClickedCommand { get; private set; }
        public ICommand ButtonOpenClickedCommand { get; private set; }
        public ICommand ButtonCompletedClickedCommand { get; private set; }
        public ICommand ButtonOnSiteClickedCommand { get; private set; }

        public MainPageViewModel()
        {
            // An empty search text adds no search condition in SearchWorkOrderList, just as null
            // would.
            SearchBarText = string.Empty;

            // Each lambda reads the delegate property when the command runs, so a handler the page
            // assigns after construction is the one that gets called.
            ButtonAllClickedCommand = new Command(sender => OnButtonAllClicked.Invoke(sender));
            ButtonOpenClickedCommand = new Command(sender => OnButtonOpenClicked.Invoke(sender));
            ButtonCompletedClickedCommand = new Command(sender => OnButtonCompletedClicked.Invoke(sender));
            ButtonOnSiteClickedCommand = new Command(sender => OnButtonOnSiteClicked.Invoke(sender));
            // SearchWorkOrderList finishes its work before it returns, so awaiting its task here
            // only continues with work already done.
            SearchButtonCommand = new Command(async sender => await SearchWorkOrderList());
        }

        public string SearchBarText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchBarText");
            }
        }

        /// <summary>
        /// -1 shows all work orders, 0 Open, 1 Completed and 2 On Site. Setting it refilters the
        /// list and recolours the filter buttons.
        /// </summary>
        public int ListViewSelectedFilterButton
        {
            get { return _listViewSelectedFilterButton; }
            set
            {
                _listViewSelectedFilterButton = value;
                // The returned task is already complete, so the shown list is refilled before the
                // colour notifications below go out.
                SearchWorkOrderList();
                OnPropertyChanged("ListViewAllColor");
                OnPropertyChanged("ListViewOpenColor");
                OnPropertyChanged("ListViewCompletedColor");
                OnPropertyChanged("ListViewOnSiteColor");
            }
        }

        /// <summary>
        /// -1 is outside the switch cases in SearchWorkOrderList, so selecting All applies no
        /// status condition.
        /// </summary>
        public Color ListViewAllColor => FilterButtonColor(-1);
        public Color ListViewOpenColor => FilterButtonColor((int)BusinessStatus.Open);
        public Color ListViewCompletedColor => FilterButtonColor((int)BusinessStatus.Completed);
        public Color ListViewOnSiteColor => FilterButtonColor((int)BusinessStatus.OnSite);

        /// <summary>
        /// The selected filter button is white and the others are grey.
        /// </summary>
        Color FilterButtonColor(int button)
        {
            return ListViewSelectedFilterButton == button ? Color.FromHex("#FFFFFF") : Color.FromHex("#B5B5B5");
        }

        /// <summary>
        /// The page binds to this one instance. It is cleared and refilled in place, never
        /// replaced, so the binding keeps watching the same collection.
        /// </summary>
        public ObservableCollection<WorkOrderCellViewModel> ListViewElements { get; private set; } = new ObservableCollection<WorkOrderCellViewModel>();

        /// <summary>
        /// A new non-null selection sends "WorkOrderSelected"; the page clears it after a reload.
        /// </summary>
        public WorkOrderCellViewModel ListViewSelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                // SetProperty calls ListViewItemSelected before this notification goes out. If the
                // cell that is already selected is assigned again, nothing is sent, and the same
                // row sends nothing until the selection has been cleared.
                if (SetProperty(ref _SelectedItem, value))
                    OnPropertyChanged("ListViewSelectedItem");
            }
        }

        /// <summary>
        /// Rebuilds every cell from the stored work orders, nearest first, and reapplies the filter
        /// and search text.
        /// </summary>
        public Task ClearAndReloadListViewElements()
        {
            WorkOrderDataStore wods = new WorkOrderDataStore();
            // Every stored work order gets a new cell, so the old cells, including the selected
            // one, are no longer in the list.
            _listViewElements = wods.ListOfWorkOrders().Select(wo => new WorkOrderCellViewModel(wo)).ToList();

            // Without location permission the cells show "? mi" and keep the stored order.
            SortListViewByPosition(gpsService.HasLocationPermissions() ? gpsService.GetLastKnownLocation() : null);
            // The work is done synchronously, so the task returned here is already complete.
            return Task.CompletedTask;
        }

        public void SortListViewByPosition(Location location)
        {
            // Every cell gets the same reference point, which may be null. Distance is read only
            // after this, so the sort uses the new point.
            _listViewElements.ForEach(cell => cell.ReferencePoint = location);
            // OrderBy is a stable sort, so cells at equal distance keep their previous order.
            _listViewElements = _listViewElements.OrderBy(cell => cell.Distance).ToList();
            // Refills the shown list so it follows the new order.
            SearchWorkOrderList();
        }

        /// <summary>
        /// Refills ListViewElements from every cell whose status matches the filter button and, when
        /// there is search text, whose store, number or status contains it.
        /// </summary>
        public Task SearchWorkOrderList()
        {
            // The query stays deferred over the master list until the ToList below runs.
            IEnumerable<WorkOrderCellViewModel> cells = _listViewElements;

            // Any value not listed in these cases, such as -1, leaves every cell in. For example,
            // 1 keeps only the Completed cells.
            switch (ListViewSelectedFilterButton)
            {
                case (int)BusinessStatus.Open:
                    cells = cells.Where(cell => cell.BusinessStatus == BusinessStatus.Open);
                    break;
                case (int)BusinessStatus.Completed:
                    cells = cells.Where(cell => cell.BusinessStatus == BusinessStatus.Completed);
                    break;
                case (int)BusinessStatus.OnSite:
                    cells = cells.Where(cell => cell.BusinessStatus == BusinessStatus.OnSite);
                    break;
            }

            if (!string.IsNullOrEmpty(SearchBarText))
                cells = cells.Where(cell => cell.Contains(SearchBarText));

            // Clearing the shown collection leaves the query untouched, because the query reads
            // _listViewElements.
            ListViewElements.Clear();
            cells.ToList().ForEach(cell => ListViewElements.Add(cell));
            OnPropertyChanged("ListViewElements");
            return Task.CompletedTask;
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Pull to refresh always asks the server: settings, location, the work orders near it,
        /// then their surveys, and reloads the list from the replaced table.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The finally block sets this back to false on every way out, including the
                    // early returns.
                    IsRefreshing = true;
                    MessagingCenter.Send(this, "ShowActivity");
                    try
                    {
                        // This runs before the permission check, so settings are downloaded even
                        // when the work orders cannot be.
                        Settings.DownloadAndSetGlobals();

                        // The early return leaves the stored table and the list unchanged, and the
                        // finally block still closes popups and stops the spinner.
                        if (!gpsService.HasLocationPermissions())
                        {
                            MessagingCenter.Send<MainPageViewModel, string>(this, "ShowGpsAlert", "Phone location is disabled, please enable to retrieve Work Orders.");
                            return;
                        }

                        Location currentLocation;
                        try
                        {
                            // A position failure gets its own alert with the exception's message
                            // and never reaches the outer catch blocks.
                            currentLocation = await gpsService.GetCurrentPosition();
                        }
                        catch (Exception e)
                        {
                            MessagingCenter.Send<MainPageViewModel, string>(this, "ShowLocationAlert", e.Message);
                            return;
                        }

                        CfServicesHub hub = new CfServicesHub();
                        List<WorkOrderDTO> woDTOS = await hub.WorkOrders(currentLocation);
                        // The work order numbers are sent before the table is replaced, and they
                        // come from the download, not from the store.
                        MessagingCenter.Send<MainPageViewModel, List<string>>(this, "RetrieveSurveys", woDTOS.Select(wo => wo.WorkOrderNumber).ToList());
                        // The table must be replaced before the reload, because
                        // ClearAndReloadListViewElements rebuilds the cells from the store.
                        new WorkOrderDataStore().ReplaceAllWorkOrderTable(woDTOS);
                        await ClearAndReloadListViewElements();
                    }
                    catch (JsonReaderException)
                    {
                        // A response from anywhere in the try block that cannot be read as JSON
                        // logs the user out instead of showing the connection message.
                        MessagingCenter.Send<MainPageViewModel>(this, "LogOut");
                    }
                    catch (Exception)
                    {
                        // Every other exception, whatever its cause, shows the same no-internet
                        // message.
                        MessagingCenter.Send<MainPageViewModel, string>(this, "CfServicesHubError", "Unable to refresh list, no Internet connection detected");
                    }
                    finally
                    {
                        // Every open popup is closed here, not only one opened during this
                        // refresh.
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                            await PopupNavigation.Instance.PopAllAsync();
                        IsRefreshing = false;
                    }
                });
            }
        }

        /// <summary>
        /// This is used only by ListViewSelectedItem, so CallerMemberName supplies
        /// "ListViewSelectedItem" and the check below matches.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses object.Equals, so assigning the value already stored returns false before
            // either the store or ListViewItemSelected is reached.
            if (Equals(storage, value))
                return false;

            storage = value;

            // The selection message is sent while the value is being stored, before the caller
            // raises PropertyChanged. Assigning null stores it, and ListViewItemSelected then
            // returns without sending anything.
            if (propertyName == "ListViewSelectedItem")
                ListViewItemSelected();

            return true;
        }

        /// <summary>
        /// Sends the selected work order's row as stored now; a row no longer stored raises
        /// "IssueAlert" instead.
        /// </summary>
        public void ListViewItemSelected()
        {
            if (ListViewSelectedItem == null)
                return;

            WorkOrderTable workOrder = new WorkOrderDataStore().Select(ListViewSelectedItem.WorkOrderId);
            if (workOrder == null)
            {
                MessagingCenter.Send<MainPageViewModel, string>(this, "IssueAlert", "This work order is no longer available. Please refresh the list.");
                return;
            }

            MessagingCenter.Send<MainPageViewModel, WorkOrderTable>(this, "WorkOrderSelected", workOrder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
