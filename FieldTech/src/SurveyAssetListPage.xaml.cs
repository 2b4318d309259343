/*
 * Shows the survey's assets in a filterable, searchable list and opens an inspection page for a
 * chosen or newly added asset. The view model owns the list and filter state; the page only
 * forwards filter clicks, search text and selections to it. Other pages talk to this one through
 * MessagingCenter: survey pages can push modal pages or ask for a refresh, and the barcode page
 * returns scanned text. Submitting queues every image added since the last submission, then the
 * survey file, and moves the submission cutoff forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FieldTech.Bll.Question;
using FieldTech.Bll;
using FieldTech.ViewModel;
using MILEFEN.Survey.Services;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyAssetListPage : ContentPage
    {
        ISurveyManagerService surveyManagerService;
        IQuestionPageSelector questionPageSelector;
        ISurveyResourceManager surveyResourceManager;
        /// <summary>
        /// True only between tapping the barcode image and the first non-empty scan result, so scan
        /// messages arriving at other times are ignored.
        /// </summary>
        bool canUseBarcode = false;
        /// <summary>
        /// Used both as the action sheet's cancel label and to recognise that the user picked
        /// cancel.
        /// </summary>
        private static string CancelText = "Cancel";

        /// <summary>
        /// The asset list is handed straight to the view model; the services are also kept here for
        /// refreshes, submission and starting inspections.
        /// </summary>
        public SurveyAssetListPage(ISurveyManagerService sms, IQuestionPageSelector qps, ISurveyResourceManager srm, List<Asset> assetList)
        {
            InitializeComponent();

            this.surveyManagerService = sms;
            this.questionPageSelector = qps;
            this.surveyResourceManager = srm;
            this.BindingContext = new SurveyAssetListPageViewModel(assetList, sms, srm);
            // List rows come from the view model's ListViewElements property, so rebuilding the
            // list there updates the view.
            this.ListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListViewElements");
            // A missing resource gives an empty label instead of null.
            this.FilterButtonAll.Text = this.surveyResourceManager.GetResource("all") ?? "";
            this.FilterButtonTodo.Text = this.surveyResourceManager.GetResource("todo") ?? "";
            this.FilterButtonCompleted.Text = this.surveyResourceManager.GetResource("completed") ?? "";
            this.FilterButtonRemoved.Text = this.surveyResourceManager.GetResource("removed") ?? "";
            ListView.HasUnevenRows = true;

            // These subscriptions are made once per page instance and are removed only in the
            // finalizer, so they keep working while the page is hidden behind modal pages.
            WireRemoteMessages();

            (this.BindingContext as SurveyAssetListPageViewModel).UpdateSubmitStatus();
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the page, not when it leaves the screen.
        /// </summary>
        ~SurveyAssetListPage()
        {
            UnwireRemoteMessages();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SurveyAssetListPageViewModel viewModel = BindingContext as SurveyAssetListPageViewModel;
            // Each filter handler sets the view model's selected tab to the matching enum value
            // cast to int; they are reassigned on every appearance.
            viewModel.OnButtonAllClicked = delegate (object sender) { (this.BindingContext as SurveyAssetListPageViewModel).ListViewTopNavButton = (int)ListViewTopNavNumber.All; };
            viewModel.OnButtonToDoClicked = delegate (object sender) { (this.BindingContext as SurveyAssetListPageViewModel).ListViewTopNavButton = (int)ListViewTopNavNumber.ToDo; };
            viewModel.OnButtonCompletedClicked = delegate (object sender) { (this.BindingContext as SurveyAssetListPageViewModel).ListViewTopNavButton = (int)ListViewTopNavNumber.Completed; };
            viewModel.OnButtonRemovedClicked = delegate (object sender) { (this.BindingContext as SurveyAssetListPageViewModel).ListViewTopNavButton = (int)ListViewTopNavNumber.Removed; };
            // Subscribed on each appearance and removed in OnDisappearing, so selections are
            // handled only while this page is visible.
            MessagingCenter.Subscribe<SurveyAssetListPageViewModel, Asset>(this, "AssetSelected", async (sender, asset) =>
            {
                // Any status other than open asks for confirmation first; declining sends
                // ClearSelected2 and opens nothing.
                if (asset.Status != AssetStatus.open.ToString())
                {
                    if (!(await this.DisplayAlert(this.surveyResourceManager.GetResource("alert")??"",
                        this.surveyResourceManager.GetResource("surveyEditCompletedAsset")??"",
                        this.surveyResourceManager.GetResource("yes")??"", this.surveyResourceManager.GetResource("no")??"")))
                    {
                        MessagingCenter.Send(this, "ClearSelected2");
                        return;
                    }
                }
                // The asset id is passed as a string, the form StartInspection takes.
                BeginInspection(asset.Id.ToString());
            });

        }

        void WireRemoteMessages()
        {
            MessagingCenter.Subscribe<SurveyContentPage, Page>(this, "PushNavModalNoTransition", async (sender, nav) =>
            {
                await this.Navigation.PushModalAsync(nav, animated: false);
            });

            // This and RefreshAssetList2 do the same thing for two different senders: fetch the
            // full list from the service again and rebuild the view model's list.
            MessagingCenter.Subscribe<SurveyAssetListPageViewModel>(this, "RefreshAssetList", (sender) =>
            {
                (this.BindingContext as SurveyAssetListPageViewModel).BuildAssetList(surveyManagerService.GetAssetList());
            });

            MessagingCenter.Subscribe<SurveyContentPage>(this, "RefreshAssetList2", (sender) =>
            {
                (this.BindingContext as SurveyAssetListPageViewModel).BuildAssetList(surveyManagerService.GetAssetList());
            });

            MessagingCenter.Subscribe<BarcodeScanPage, string>(this, "BarcodeScanResult", (sender, scanText) => {
                // The scan is appended to the current search text, for example "AB" plus a scan of
                // "123" gives "AB123"; the flag is then cleared so only one result is taken.
                if (canUseBarcode && !string.IsNullOrEmpty(scanText))
                {
                    ((this.BindingContext as SurveyAssetListPageViewModel).SearchBarText) += scanText;
                    canUseBarcode = false;
                }
            });
        }

        void UnwireRemoteMessages()
        {
            MessagingCenter.Unsubscribe<SurveyContentPage, Page>(this, "PushNavModalNoTransition");
            MessagingCenter.Unsubscribe<SurveyAssetListPageViewModel>(this, "RefreshAssetList");
            MessagingCenter.Unsubscribe<SurveyContentPage>(this, "RefreshAssetList2");
            MessagingCenter.Unsubscribe<BarcodeScanPage, string>(this, "BarcodeScanResult");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<SurveyAssetListPageViewModel, Asset>(this, "AssetSelected");
            MessagingCenter.Unsubscribe<SurveyAssetListPage, Asset>(this, "AddAsset");
        }

        /// <summary>
        /// Every text change re-runs the view model's search over the list.
        /// </summary>
        public void OnTextChangedEvent(object sender, EventArgs e)
        {
            (this.BindingContext as SurveyAssetListPageViewModel).SearchAssetList();

        }

        public async void OnBarcodeImageTapped(object sender, EventArgs e)
        {
            this.canUseBarcode = true;
            await this.Navigation.PushModalAsync(new BarcodeScanPage());
        }



        public async void OnAssetSubmitButtonClicked(object sender, EventArgs e)
        {
            // When the view model reports nothing to submit, only the submit status is refreshed.
            if ((this.BindingContext as SurveyAssetListPageViewModel).CanSubmit)
            {
                FieldTech.Bll.CfServicesHub cf = new CfServicesHub();
                // Only images created after the last SubmittedOn are queued, so a repeated submit
                // sends just the images added since the previous one.
                List<ImageFileInfo> imageFileInfos = surveyManagerService.GetAddedImages()
                    .Where(o => o.CreateDate > surveyManagerService.SubmittedOn).ToList();

                imageFileInfos.ForEach((i) =>
                   {
                       cf.EnqueueSurveyImageUpload(surveyManagerService.WorkOrderNumber, i.FileName, i.PropertyName, i.FullFileName, i.AssetId, i.AssetType);
                   });
                // The survey file is queued after its images; SetSubmitOn then moves the cutoff so
                // the next submit skips these images.
                cf.EnqueueSurvey(surveyManagerService.WorkOrderNumber, surveyManagerService.SurveyFile);
                surveyManagerService.SetSubmitOn();
            }
            (this.BindingContext as SurveyAssetListPageViewModel).UpdateSubmitStatus();
        }

        public async void OnNewAssetButtonClicked(object sender, EventArgs e)
        {
            // Materialised once so the same choices back both the action sheet labels and the
            // lookup below.
            var assetChoiceList = surveyManagerService.GetNewAssetChoices().ToList();
            var action = await this.DisplayActionSheet("New Asset Action", SurveyAssetListPage.CancelText, null,
                assetChoiceList.Select(a => a.Label).ToArray());
            // Dismissing the sheet can return null or the cancel label; both count as no choice.
            if (!string.IsNullOrWhiteSpace(action) && action != CancelText)
            {
                // Labels are matched exactly; if two choices share a label, the first one's value
                // is used.
                string assetType = assetChoiceList.First(c => c.Label == action).Value;
                BeginInspectionNewAsset(assetType);
            }
            else
            {
                // With no choice made, the current asset list is broadcast as AssetAdded instead.
                List<Asset> assetList = surveyManagerService.GetAssetList();
                MessagingCenter.Send(this, "AssetAdded", assetList);
            }
        }

        /// <summary>
        /// Starts a new asset's inspection in the service, picks the page for its first question's
        /// type and pushes it modally without awaiting.
        /// </summary>
        void BeginInspectionNewAsset(string AssetType)
        {
            Question question = surveyManagerService.StartInspectionNewAsset(AssetType);
            var page = questionPageSelector.SelectPage(question.Type);
            this.Navigation.PushModalAsync(page);
        }
        /// <summary>
        /// Same as BeginInspectionNewAsset but resumes the inspection of an existing asset by id.
        /// </summary>
        void BeginInspection(string id)
        {
            Question question = surveyManagerService.StartInspection(id);
            var page = questionPageSelector.SelectPage(question.Type);
            this.Navigation.PushModalAsync(page);
        }
    }
}
