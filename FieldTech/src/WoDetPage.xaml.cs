/*
 * Shows one work order's details, read from the local work order store, and supplies the bound
 * model with commands to check in, call support, open the gallery, and open either a survey or the
 * work order document. The constructor builds a WoDetPageModel whose commands are closures over
 * the loaded record, the data store and the survey flags, and sets that model as the binding
 * context. A check-in tap compares the device position with the record's geofence. When the device
 * is too far away, the tap publishes a "cancheckinout" message, which the subscription made in
 * OnAppearing turns into an alert. OnAppearing also reloads the record by its remote id and raises
 * change notifications, so the check-in text refreshes when the user navigates back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using FieldTech.Bll;
using FieldTech.Dal;

using MILEFEN.Survey.Services;
using MILEFEN.Survey.Common.Interfaces;
using FieldTech;

using MILEFEN.Survey.Services.DAL;
using MILEFEN.Survey.Common.Models;
using System.Security;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Language;
using Newtonsoft.Json;
using FieldTech.Tables;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Rg.Plugins.Popup.Services;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WoDetPage : ContentPage
    {
        /// <summary>
        /// Assigned only inside the image tap handler, and a new instance is built on each survey
        /// tap.
        /// </summary>
        private ISurveyManagerService surveyManagerService;
        private ISurveyService surveyService;
        /// <summary>
        /// Set in the constructor only when a survey file exists and the user's claim allows
        /// surveys; the image tap handler uses it only under that same condition.
        /// </summary>
        private IFileProvider mobileFile;

        public WorkOrderTable WorkOrderRecord { get; set; }
        /// <summary>
        /// Recomputed from the geofence test on every check-in tap before it is read.
        /// </summary>
        public bool canCheckInOut { get; set; }
        public WoDetPage(int WorkOrderId, bool surveyFileExists = false, string useremail = null)
        {
            InitializeComponent();

            WorkOrderDataStore wods = new WorkOrderDataStore();
            var wo = wods.Select(WorkOrderId);
            WorkOrderRecord = wo;

            // An OnSite status is shown as "On Site"; any other status is shown under its enum
            // name.
            Title = wo.BusinessStatus.ToString().Replace("OnSite", "On Site");
            //Load the svg image

            string useThisSvg = string.Empty;

            // A missing claim counts as false; a present claim goes through Convert.ToBoolean, so
            // a value of "true" enables surveys.
            var canUseSurvey = Globals.UserClaims.ContainsKey(Globals.CanUseSurveyClaimKey) ? Convert.ToBoolean(Globals.UserClaims[Globals.CanUseSurveyClaimKey]) : false;
            if (surveyFileExists && canUseSurvey)
            {
                //swap svg to survey
                useThisSvg = "e_survey_icon.svg";
                // The survey icon is sized by width with a small vertical margin, while the
                // document icon below is sized by height.
                DocumentOrSurveyImage.WidthRequest = 40;
                DocumentOrSurveyImage.Margin = new Thickness(0, 3, 0, 3);

                //do set up here.. user may not use survey page at all
                mobileFile = new MobileFileProvider(useremail);
                surveyService = new SurveyService(mobileFile);
            }
            else
            {
                useThisSvg = "woDetDocument.svg";
                DocumentOrSurveyImage.HeightRequest = 40;

            }


            // Each command captures wo, wods, surveyFileExists and canUseSurvey from this
            // constructor.
            var dataModel = new WoDetPageModel(useThisSvg)
            {
                WorkOrderRecord = wo,


                CheckIn = new Command(async (obj) =>
                {
                    // Taken from BindingContext when the command runs, which is dataModel once the
                    // constructor has finished.
                    var woDetModel = BindingContext as WoDetPageModel;

                    var gpsService = new GpsService();
                    var currentLocation = await gpsService.GetCurrentPositionForCheckInCheckOut().ConfigureAwait(true);

                    var lat = wo.Latitude;
                    var lng = wo.Longitude;
                    var maxDistance = wo.GeoFence.ToString();
                    // The result is in miles and is compared with GeoFence in the same unit, as
                    // the alert text in OnAppearing says.
                    var distance = gpsService.GetMiles(currentLocation, lat, lng);

                    // With no GeoFence there is no distance limit either.
                    if (wo.GeoFence != null)
                    {
                        // A GeoFence of zero or less means no limit. For example, with a GeoFence
                        // of 0.5 a distance of 0.8 blocks the action and a distance of 0.3 allows
                        // it.
                        if (wo.GeoFence > 0 && distance > wo.GeoFence)
                        {
                            canCheckInOut = false;
                        }
                        else
                        {
                            canCheckInOut = true;
                        }
                    }
                    else
                    {
                        canCheckInOut = true;
                    }


                    // An already checked-in work order opens WoDetCheckInPage instead of the
                    // check-in popup.
                    if (woDetModel.IsCheckedIn)
                    {

                        if (canCheckInOut)
                        {
                            await Navigation.PushAsync(new WoDetCheckInPage(woDetModel.WorkOrderRecord.WorkOrderId));
                        }
                        else
                        {
                            // maxDistance is the string form of GeoFence, and the OnAppearing
                            // subscriber places it in the alert.
                            MessagingCenter.Send(this, "cancheckinout", maxDistance);
                        }

                    }
                    else
                    {
                        if (canCheckInOut)
                        {
                            await PopupNavigation.Instance.PushAsync(new CheckInPopupPage()
                            {
                                WorkOrderRecord = WorkOrderRecord,
                                AfterCheckIn = () =>
                                {
                                    // Re-reads the record by its local id after the popup
                                    // finishes, so the model and the page title show the stored
                                    // state; the raised property names then refresh the bound
                                    // labels.
                                    woDetModel.WorkOrderRecord = wods.Select(woDetModel.WorkOrderRecord.WorkOrderId);

                                    Title = woDetModel.WorkOrderRecord.BusinessStatus.ToString().Replace("OnSite", "On Site");

                                    woDetModel.OnPropertyChanged("CheckInDayText");
                                    woDetModel.OnPropertyChanged("CheckInTimeText");
                                    woDetModel.OnPropertyChanged("IsCheckedIn");
                                    woDetModel.OnPropertyChanged("NumberOfTechniciansText");
                                },

                            }, true);
                        }
                        else
                        {
                            MessagingCenter.Send(this, "cancheckinout", maxDistance);
                        }

                    }

                }),

                MakePhoneCall = new Command((obj) =>
                {
                    //Get the support number from the setting Table
                    var phoneNumber = Settings.GetKey<string>("SupportNumber");

                    // The tel: URI passes the configured support number to the device dialer.
                    Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
                }),

                ShowGalPage = new Command(async (obj) =>
                {
                    await Navigation.PushAsync(new GalPage(WorkOrderRecord.WorkOrderId));
                }),

                ImageTapCommand = new Command(async (obj) =>
                {
                    //open controller if survey available

                    if (surveyFileExists && canUseSurvey)
                    {
                        // The survey file name is the prefix, then the work order number, then the
                        // postfix.
                        var stream = mobileFile.ReadFile($"{CommonStatic.SurveyFileNamePrefix}{WorkOrderRecord.WorkOrderNumber}{CommonStatic.SurveyFileNamePostfix}");

                        // The survey services are built in dependency order: resource manager,
                        // validator context, validation service, a repository over the file
                        // stream, the workflow service, and finally the manager.
                        ILogger logger = NullLogger.Instance;
                        var resourceManager = new SurveyResourceManager("en-US");
                        var validatorContext = new ValidatorContext(resourceManager);

                        var validationService = new ValidationService(validatorContext);
                        var surveyRepository = new SurveyRepositoryJson(
                            stream,
                            surveyService, mobileFile, logger, resourceManager);
                        var workflowService = new WorkFlowService(logger,
                            validationService, surveyRepository);
                        var resourceRepository = new ResourceRepository(mobileFile);

                        surveyManagerService = new SurveyManagerService(logger, surveyService, workflowService,
                            surveyRepository, resourceRepository, validationService);

                        // The deserialized survey is loaded into the manager before SurveyMainPage
                        // receives the manager.
                        var survey = surveyService.DeserializeFromStream(stream);
                        surveyManagerService.Load(survey);

                        // Both the survey path and the document path push a popup before
                        // navigating to the viewer page.
                        await PopupNavigation.Instance.PushAsync(new PopupPage() { }, true);
                        await Navigation.PushAsync(new SurveyMainPage(surveyManagerService, resourceManager, mobileFile as MobileFileProvider, WorkOrderRecord.DocumentUrl, WorkOrderRecord.WorkOrderNumber));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(WorkOrderRecord.DocumentUrl))
                        {
                            await DisplayAlert("Info", "No document found", "OK");
                        }
                        else
                        {
                            var url = WorkOrderRecord.DocumentUrl;
                            
                            // A relative document path gets the fixed host and
                            // CfServicesHub.RelUrlBase placed in front of it. For example,
                            // "/docs/a.pdf" becomes host + RelUrlBase + "/docs/a.pdf".
                            if (!WorkOrderRecord.DocumentUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                url = "https://www.fieldservice.example" + CfServicesHub.RelUrlBase + WorkOrderRecord.DocumentUrl;
                            }

                            await PopupNavigation.Instance.PushAsync(new PopupPage() { }, true);
                            await Navigation.PushAsync(new DocVwPage(url));
                        }
                        
                    }
                })
            };

            BindingContext = dataModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = BindingContext as WoDetPageModel;

            var wods = new WorkOrderDataStore();

            //Refresh the Page if the Data was Changed
            WorkOrderRecord = wods.SelectByRemoteId(WorkOrderRecord.WorkOrderRemoteId);
            // The page property and the model each get a freshly queried record, both looked up by
            // the remote id.
            model.WorkOrderRecord = wods.SelectByRemoteId(WorkOrderRecord.WorkOrderRemoteId);

            Title = model.WorkOrderRecord.BusinessStatus.ToString().Replace("OnSite", "On Site");

            model.OnPropertyChanged("CheckInDayText");
            model.OnPropertyChanged("CheckInTimeText");
            model.OnPropertyChanged("IsCheckedIn");
            model.OnPropertyChanged("NumberOfTechniciansText");

            // Removing the subscription before adding it stops repeated appearances from stacking
            // handlers, which would show the alert several times. Passing this as the source
            // limits the handler to messages sent by this page instance.
            MessagingCenter.Unsubscribe<WoDetPage, string>(this, "cancheckinout");
            MessagingCenter.Subscribe<WoDetPage, string>(this, "cancheckinout", async (sender, value) =>
            {
                // value is the geofence text, so a GeoFence of 0.5 produces "within 0.5 miles".
                await DisplayAlert("Check In/Out Error", "You must be within " + value + " miles to check in or check out of this work order.  Please try again.", "OK");
            }, this);
        }
    }
}
