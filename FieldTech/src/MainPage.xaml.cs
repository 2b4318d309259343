/*
 * The work-order list screen: it loads work orders and their survey files and routes user actions
 * and app messages to the view model or to other pages. OnAppearing sets the view model's filter
 * and check-in/out callbacks, subscribes the MessagingCenter handlers, then sends
 * "RetrieveWorkOrderList" to itself to start the first load. RetrieveWorkOrderList downloads work
 * orders near the current position when needed and stores them locally. It also publishes
 * "RetrieveSurveys", so each order's survey JSON is saved as a file under the user's email, and
 * then reloads the list. The static flags let only one work-order refresh and one batch survey
 * refresh run at a time, across all instances. OnDisappearing removes every subscription except
 * the barcode one, which only the finalizer removes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using FieldTech.Models;
using FieldTech.ViewModel;
using FieldTech.Dal;
using FieldTech.Tables;
using FieldTech.Bll;
using MILEFEN.Survey.Common;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using Settings = FieldTech.Bll.Settings;

namespace FieldTech
{
    public partial class MainPage : ContentPage
    {
        #region members
        /// <summary>
        /// Static, so it outlives the page. Once true, RetrieveWorkOrderList downloads again only
        /// when the local work-order table is empty.
        /// </summary>
        public static bool HasPulledWorkOrdersOnce = false;
        /// <summary>
        /// Static re-entry guard for RetrieveWorkOrderList, shared by all instances. A call made
        /// while one is running returns at once.
        /// </summary>
        static bool IsRefreshingWorkOrders = false;
        /// <summary>
        /// Static re-entry guard for RetrieveSurveys. The MainPage-sent "RetrieveSurveys" handler
        /// also checks it before calling.
        /// </summary>
        static bool IsRefreshingSurvey = false;
        /// <summary>
        /// True only between a tap on the barcode image and the next non-empty scan result, so
        /// results arriving without a preceding tap are ignored.
        /// </summary>
        private bool canUseBarcode;
        /// <summary>
        /// Work order numbers whose survey file this instance has saved or found on disk.
        /// RetrieveSurveys leaves them out of the server request.
        /// </summary>
        private List<string> surveyFileNumbers = new List<string>();
        /// <summary>
        /// Account email, read from Globals.AccountBucket["emailAddress"]. It selects the per-user
        /// MobileFileProvider that survey files are checked and saved through.
        /// </summary>
        private string useremail = string.Empty;
        private GpsService gpsService = new GpsService();
        private static Location DefaultLocation = new Location() { Latitude = 35.3383434, Longitude = -80.7650012 };
        #endregion

        #region constructors
        public MainPage()
        {
            InitializeComponent();
            Title = "Work Orders";
            BindingContext = new MainPageViewModel();
            // Binds the list to the view model's ListViewElements; uneven rows let each cell size
            // to its content.
            ListView.SetBinding(ListView.ItemsSourceProperty, "ListViewElements");
            ListView.HasUnevenRows = true;           
        }
        #endregion
        #region event handlers
        public async void OnTextChangedEvent(object sender, EventArgs e)
        {
            // Runs the view model's search on every change to the search text.
            await (BindingContext as MainPageViewModel).SearchWorkOrderList();
        }
        public async void OnBarcodeImageTapped(object sender, EventArgs e)
        {
            // Set before the scanner opens so the BarcodeScanResult handler accepts its result.
            canUseBarcode = true;
            await Navigation.PushModalAsync(new BarcodeScanPage());
        }
        ~MainPage()
        {
            // The BarcodeScanResult subscription is removed here rather than in OnDisappearing, so
            // it stays active while the scanner page covers this one.
            MessagingCenter.Unsubscribe<BarcodeScanPage, string>(this, "BarcodeScanResult");
        }

        #endregion

        #region methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Publishes "requestPortrait" each time the page appears.
            MessagingCenter.Send<MainPage>(this, "requestPortrait");
            MainPageViewModel mainPageVm = BindingContext as MainPageViewModel;
            // The filter-button callbacks only set ListViewSelectedFilterButton. All stores -1 and
            // the others store the BusinessStatus value cast to int.
            mainPageVm.OnButtonAllClicked = new MainPageViewModel.OnButtonAllClickedDelegate
                ((object sender) =>
            {
                (BindingContext as MainPageViewModel).ListViewSelectedFilterButton = -1;
                return;
            });
            mainPageVm.OnButtonOpenClicked = new MainPageViewModel.OnButtonOpenClickedDelegate
               ((object sender) =>
            {
                (BindingContext as MainPageViewModel).ListViewSelectedFilterButton = (int)BusinessStatus.Open;
                return;
            });
            mainPageVm.OnButtonCompletedClicked = new MainPageViewModel.OnButtonCompletedClickedDelegate
               ((object sender) =>
               {
                   (BindingContext as MainPageViewModel).ListViewSelectedFilterButton = (int)BusinessStatus.Completed;
                   return;
               });
            mainPageVm.OnButtonOnSiteClicked = new MainPageViewModel.OnButtonOnSiteClickedDelegate
                ((object sender) =>
                {
                    (BindingContext as MainPageViewModel).ListViewSelectedFilterButton = (int)BusinessStatus.OnSite;
                    return;
                });
            // Check-in writes OnSite to the store, then re-reads the row and replaces the cell at
            // the same index so the list shows the stored record. First() throws if the order is
            // not in ListViewElements.
            mainPageVm.OnWorkOrderCheckIn = new MainPageViewModel.OnWorkOrderCheckInDelegate
                ((WorkOrderTable wo) =>
                {
                    WorkOrderDataStore wDS = new WorkOrderDataStore();
                    wDS.Update(wo, new { BusinessStatus = BusinessStatus.OnSite });
                    int index = mainPageVm.ListViewElements.IndexOf(
                        mainPageVm.ListViewElements
                        .Where(v => v.WorkOrderId == wo.WorkOrderId).First());
                    WorkOrderTable updatedWO = wDS.Select(wo.WorkOrderId);
                    mainPageVm.ListViewElements[index] = new WorkOrderCellViewModel(updatedWO);
                    return;
                });
            // Same steps as check-in, but writes Completed.
            mainPageVm.OnWorkOrderCheckOut = new MainPageViewModel.OnWorkOrderCheckOutDelegate
                ((WorkOrderTable wo) =>
                {
                    WorkOrderDataStore wDS = new WorkOrderDataStore();
                    wDS.Update(wo, new { BusinessStatus = BusinessStatus.Completed });
                    int index = mainPageVm.ListViewElements.IndexOf(
                     mainPageVm.ListViewElements
                     .Where(v => v.WorkOrderId == wo.WorkOrderId).First());
                    WorkOrderTable updatedWO = wDS.Select(wo.WorkOrderId);
                    mainPageVm.ListViewElements[index] = new WorkOrderCellViewModel(updatedWO);
                    return;
                });

            #region MessageCenter
            // Every subscription below is matched by an Unsubscribe in OnDisappearing except
            // BarcodeScanResult. They are added again each time the page appears.
            MessagingCenter.Subscribe<MainPage,string>
                (this, "ShowGpsAlert", async (MainPage sender, string arg) => 
                {
                    await DisplayAlert("Error", arg, "Close");
                });
            MessagingCenter.Subscribe<MainPageViewModel, string>
                (this, "ShowGpsAlert", async (MainPageViewModel sender, string arg) =>
                {
                    await DisplayAlert("Error", arg, "Close");
                });
            MessagingCenter.Subscribe<MainPageViewModel, string>
                (this, "ShowLocationAlert", async (MainPageViewModel sender, string arg) =>
                {
                    // The message argument is ignored; a fixed text is shown.
                    await DisplayAlert("Error", "Something went wrong when retrieving location. Please ensure location services are on.", "OK");
                });
            MessagingCenter.Subscribe<MainPageViewModel, string>
                (this, "IssueAlert", async (MainPageViewModel sender, string arg) =>
                {
                    await DisplayAlert("Issue", arg, "OK");
                    // Clears the selection once the alert is dismissed.
                    mainPageVm.ListViewSelectedItem = null;

                });
            MessagingCenter.Subscribe<MainPageViewModel, WorkOrderTable>
                (this, "WorkOrderSelected", async (MainPageViewModel sender, WorkOrderTable workOrder) =>
            {
                // Same file name as RetrieveSurvey and RetrieveSurveys build, so the check matches
                // a survey saved by either.
                string surveyFileName = CommonStatic.SurveyFileNamePrefix + workOrder.WorkOrderNumber + CommonStatic.SurveyFileNamePostfix;
                if (string.IsNullOrWhiteSpace(useremail))
                {
                    // Read once and cached; the survey methods overwrite it on each call.
                    Globals.AccountBucket.TryGetValue("emailAddress", out useremail);
                }
                var mobileFile = new MILEFEN.Survey.Services.MobileFileProvider(useremail);
                if (mobileFile.FileExists(surveyFileName))
                {
                    // The page opens for the view model's selected item; the message's work order
                    // is used only to name the file. With a saved survey it gets true and the
                    // email, otherwise false and null.
                    await Navigation.PushAsync(new WoDetPage(
                        mainPageVm.ListViewSelectedItem.WorkOrderId,
                        true,
                        useremail
                        ));
                }
                else
                {
                    await Navigation.PushAsync(new WoDetPage(
                        mainPageVm.ListViewSelectedItem.WorkOrderId,
                        false,
                        null
                        ));
                }
            });
            MessagingCenter.Subscribe<MainPage, List<string>>
                 (this, "RetrieveSurveys", async (MainPage sender, List<string> workOrderNumberList) =>
                  {
                      // Self-sent requests are dropped while a batch survey refresh runs. The
                      // view-model-sent variant further down calls directly, and RetrieveSurveys'
                      // own guard returns early instead.
                      if (!IsRefreshingSurvey)
                          await RetrieveSurveys(workOrderNumberList);
                  });
            MessagingCenter.Subscribe<MainPage, string>
                (this, "RetrieveSurvey", async (MainPage sender, string workOrderNumber) =>
                {
                    await RetrieveSurvey(workOrderNumber);
                });
            MessagingCenter.Subscribe<MainPage>
                (this, "RetrieveWorkOrderList", async (MainPage sender) =>
                {
                    await RetrieveWorkOrderList();
                });
            MessagingCenter.Subscribe<MainPageViewModel, List<string>>
                (this, "RetrieveSurveys", async (MainPageViewModel sender, List<string> workOrderNumberList) =>
                {
                    await RetrieveSurveys(workOrderNumberList);
                });
            // The Android renderer can also trigger a reload of the list.
            MessagingCenter.Subscribe<FieldTech.Droid.MainPageRenderer>
                (this, "RetrieveWorkOrderList", async (FieldTech.Droid.MainPageRenderer sender) =>
                {
                    await RetrieveWorkOrderList();
                });
            MessagingCenter.Subscribe<MainPage>
                (this, "RefreshAndSortByLocation", async (MainPage sender) =>
            {
                Location location;
                try
                {
                    location = await gpsService.GetCurrentPosition();
                }
                catch (Exception)
                {
                    // On any failure the alert is shown and the list keeps its order.
                    await DisplayAlert("Error", "Something went wrong when retrieving location. Please ensure youre location is on.", "OK");
                    return;
                }

                // Sorts by gpsService.LastKnownLocation; the value just returned is not passed.
                mainPageVm.SortListViewByPosition(gpsService.LastKnownLocation);
            });
            MessagingCenter.Subscribe<MainPageViewModel>
                (this, "ToggleSearchRow", (MainPageViewModel sender) =>
            {
                // Toggles the search row between auto height and zero height, and clears the
                // search text on every toggle.
                if (WorkOrderGrid.RowDefinitions[0].Height.IsAuto)
                    WorkOrderGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Absolute);
                else
                    WorkOrderGrid.RowDefinitions[0].Height = GridLength.Auto;

                (BindingContext as MainPageViewModel).SearchBarText = "";
            });
            MessagingCenter.Subscribe<MainPageViewModel, string>
                (this, "CfServicesHubError", async (MainPageViewModel sender, string message) =>
            {
                await DisplayAlert("Information", message, "OK");
            });
            MessagingCenter.Subscribe<MainPageViewModel>
                (this, "LogOut", async (MainPageViewModel sender) =>
            {
                await Navigation.PushAsync(new LogoutPage());
            });
            MessagingCenter.Subscribe<MainPageViewModel>
                (this, "ShowActivity", async (MainPageViewModel sender) =>
                {
                    // Shows a PopupPage as an activity overlay. RetrieveWorkOrderList pops all
                    // popups when it finishes.
                    await PopupNavigation.Instance.PushAsync(new PopupPage(null));
                });
            MessagingCenter.Subscribe<BarcodeScanPage, string>
                (this, "BarcodeScanResult", (BarcodeScanPage sender, string scanText) =>
                {
                    // Appends the scan to any text already in the search bar, then disarms until
                    // the next tap.
                    if (canUseBarcode && !string.IsNullOrEmpty(scanText))
                    {
                        (BindingContext as MainPageViewModel).SearchBarText += scanText;
                        canUseBarcode = false;
                    }
                });
            #endregion
            // Starts the first load through the subscription registered above, which calls
            // RetrieveWorkOrderList.
            MessagingCenter.Send<MainPage>(this, "RetrieveWorkOrderList");
        }

        /// <summary>
        /// Fetches surveys for the given numbers that are not yet in surveyFileNumbers and saves
        /// each to a file that does not exist yet. The flag is cleared in finally even if the hub
        /// or deserialisation throws; the exception still reaches the caller.
        /// </summary>
        public async Task RetrieveSurveys(List<string> workOrderNumberList)
        {
            {
                if (IsRefreshingSurvey) return;
                try
                {
                    IsRefreshingSurvey = true;
                    CfServicesHub hub = new CfServicesHub();
                    // Reloaded on each call so files are checked and saved under the current
                    // account.
                    Globals.AccountBucket.TryGetValue("emailAddress", out useremail);
                    var mobileFile = new MILEFEN.Survey.Services.MobileFileProvider(useremail);
                    var surveyService = new MILEFEN.Survey.Services.SurveyService(mobileFile);
                    // Example: list [100, 101, 102] with 101 already recorded gives a request for
                    // [100, 102].
                    var surveyNumbersToGet =
                        workOrderNumberList.Where(id => !surveyFileNumbers.Contains(id)).ToList();
                    string jsonString = await hub.GetSurveys(
                        surveyNumbersToGet
                        );
                    var surveys = surveyService.DeserializeListFromJson(jsonString);
                    if (surveys != null && surveys.Count > 0)
                    {
                        foreach (var survey in surveys)
                        {
                            // Matches the survey to the input list. A survey whose number is not
                            // in the list stops the loop, so later surveys are not saved. For
                            // example, returned [100, 999, 102] saves only 100.
                            var woNum = workOrderNumberList.Where(
                                num => num == survey.Details.WorkOrderNumber
                                ).FirstOrDefault();
                            //break on null
                            if (string.IsNullOrWhiteSpace(woNum)) break;
                            var surveyFileName = CommonStatic.SurveyFileNamePrefix
                                + (survey?.Details?.WorkOrderNumber ?? woNum)
                                + CommonStatic.SurveyFileNamePostfix;
                            // Recorded even when the file already exists, so later calls skip this
                            // number.
                            surveyFileNumbers.Add(woNum);
                            if (!mobileFile.FileExists(surveyFileName))
                            {
                                surveyService.SaveToFile(survey, surveyFileName);
                            }
                        }
                    }
                }
                finally
                {
                    IsRefreshingSurvey = false;
                }
            }


        }

        /// <summary>
        /// Single-survey variant with no re-entry guard. Null or empty JSON does nothing. If the
        /// file already exists, the JSON is not deserialised, but the number is still recorded.
        /// </summary>
        public async Task RetrieveSurvey(string workOrderNumber)
        {
            CfServicesHub hub = new CfServicesHub();
            Globals.AccountBucket.TryGetValue("emailAddress", out useremail);
            var mobileFile = new MILEFEN.Survey.Services.MobileFileProvider(useremail);
            var surveyService = new MILEFEN.Survey.Services.SurveyService(mobileFile);
            string jsonString = await hub.GetSurvey(workOrderNumber);

            if (jsonString != null && jsonString != string.Empty)
            {
                // The same name as RetrieveSurveys and WorkOrderSelected build.
                var fileName = CommonStatic.SurveyFileNamePrefix + workOrderNumber + CommonStatic.SurveyFileNamePostfix;
                if (!mobileFile.FileExists(fileName))
                {
                    var survey = surveyService.DeserializeFromJson(jsonString);
                    surveyService.SaveToFile(survey, fileName);
                    surveyFileNumbers.Add(workOrderNumber);
                }
                else
                {
                    surveyFileNumbers.Add(workOrderNumber);
                }
            }
        }

        public async Task RetrieveWorkOrderList()
        {
            // Created before the guard check, so it is built even when the call returns early.
            WorkOrderDataStore wods = new WorkOrderDataStore();
            var mainPageVm = BindingContext as MainPageViewModel;
            if (IsRefreshingWorkOrders)
                return;
            try
            {
                IsRefreshingWorkOrders = true;

                // Opens the activity popup only if none is showing; finally closes every popup.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new PopupPage(null));
                }
                // Downloads only when the local table is empty or on the first pull since the
                // static flag was reset. Otherwise the list is rebuilt from local data.
                if (wods.ListOfWorkOrders().Count() == 0 || !HasPulledWorkOrdersOnce)
                {
                    HasPulledWorkOrdersOnce = true;
                    FieldTech.Bll.Settings.DownloadAndSetGlobals();
                    CfServicesHub hub = new CfServicesHub();

                    if (!gpsService.HasLocationPermissions())
                    {
                        // Returns without downloading; finally still closes the popup and clears
                        // the guard. HasPulledWorkOrdersOnce is already true, so the next call
                        // downloads only if the table is empty.
                        MessagingCenter.Send<MainPage, string>
                                (this, "ShowGpsAlert", "Phone location is disabled, please enable to retrieve Work Orders.");
                        return;
                    }
                    // The current position is sent with the work-order request.
                    var currentLocation = await gpsService.GetCurrentPosition();
                    List<WorkOrderDTO> woDTOS = await hub.WorkOrders(currentLocation);
                    var woNumberList = woDTOS.Select(wo => wo.WorkOrderNumber).ToList();
                    // Survey retrieval starts through the subscription and is not awaited here. It
                    // runs alongside the table replacement below.
                    MessagingCenter.Send<MainPage, List<string>>
                       (this, "RetrieveSurveys", woNumberList);
                    // Replaces the whole local work-order table with the downloaded list.
                    wods.ReplaceAllWorkOrderTable(woDTOS);
                }
                // Captured before the reload, which rebuilds ListViewElements. After the reload
                // the matching cell is scrolled to the centre and the selection is cleared.
                int? remoteId = mainPageVm?.ListViewSelectedItem?.WorkOrderRecord.WorkOrderRemoteId;
                await mainPageVm.ClearAndReloadListViewElements();
                if (remoteId != null)
                {
                    var item = mainPageVm.ListViewElements
                        .Where(v => v.WorkOrderRecord.WorkOrderRemoteId == remoteId).FirstOrDefault();
                    if (item != null)
                    {
                        ListView.ScrollTo(item, ScrollToPosition.Center, true);
                    }
                    mainPageVm.ListViewSelectedItem = null;
                }
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                // A JSON read error in this sequence sends the user to the logout page; any other
                // exception only shows an alert.
                await Navigation.PushAsync(new LogoutPage());
            }
            catch (Exception)
            {
                await DisplayAlert("Work Orders", "Unable to refresh list", "OK");
            }
            finally
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Closes every open popup, not only the one this method opened.
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                // Cleared last, after the popups close, so a new refresh cannot start while they
                // are still closing.
                IsRefreshingWorkOrders = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes each subscription added in OnAppearing except BarcodeScanResult.
            MessagingCenter.Unsubscribe<FieldTech.Droid.MainPageRenderer>(this, "RetrieveWorkOrderList");
            MessagingCenter.Unsubscribe<MainPage, string>(this, "ShowGpsAlert");
            MessagingCenter.Unsubscribe<MainPageViewModel, string>(this, "ShowGpsAlert");
            MessagingCenter.Unsubscribe<MainPageViewModel, string>(this, "ShowLocationAlert");
            MessagingCenter.Unsubscribe<MainPage>(this, "RetrieveWorkOrderList");
            MessagingCenter.Unsubscribe<MainPage>(this, "RefreshAndSortByLocation");
            MessagingCenter.Unsubscribe<MainPage, string>(this, "RetrieveSurvey");
            MessagingCenter.Unsubscribe<MainPage, List<string>>(this, "RetrieveSurveys");
            MessagingCenter.Unsubscribe<MainPageViewModel, string>(this, "IssueAlert");
            MessagingCenter.Unsubscribe<MainPageViewModel, WorkOrderTable>(this, "WorkOrderSelected");
            MessagingCenter.Unsubscribe<MainPageViewModel>(this, "ToggleSearchRow");
            MessagingCenter.Unsubscribe<MainPageViewModel, string>(this, "CfServicesHubError");
            MessagingCenter.Unsubscribe<MainPageViewModel, List<string>>(this, "RetrieveSurveys");
            MessagingCenter.Unsubscribe<MainPageViewModel>(this, "LogOut");
            MessagingCenter.Unsubscribe<MainPageViewModel>(this, "ShowActivity");
        }

        /// <summary>
        /// Opens om Map app to show WO location
        /// </summary>
        private async void OnGpsImageTapped(object sender, EventArgs args)
        {
            // Walks up from the tapped image: its parent must be a Grid whose parent is a
            // ViewCell. Any other layout yields null and throws.
            var grid = (sender as Image).Parent as Grid;
            var viewCell = grid.Parent as ViewCell;
            var contentPage = viewCell.Parent as ContentPage;
            var wocvm = viewCell.BindingContext as WorkOrderCellViewModel;
            // Opens the maps app at the record's stored coordinates, labelled with the store name.
            var location = new Location(wocvm.WorkOrderRecord.Latitude, wocvm.WorkOrderRecord.Longitude);
            var options = new Xamarin.Essentials.MapLaunchOptions
            {
                Name = wocvm.WorkOrderRecord.StoreName
            };
            await Map.OpenAsync(location, options);
        }
        #endregion
    }
}
