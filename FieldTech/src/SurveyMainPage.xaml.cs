/*
 * Acts as the survey hub for one work order. The constructor stores the injected services, reads
 * the special instructions and the button labels, sets the asset and signature status icons, and
 * queues downloads for survey images that are not stored locally yet. Each click handler shows a
 * popup page and then pushes a sub-page. OnAppearing closes any such popup when the user comes
 * back and refreshes both icons, so changes made on sub-pages show up here. The assetList field is
 * re-fetched on each icon refresh, and the asset page receives the list from the latest fetch.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Services;
using FieldTech.Bll;
using FieldTech.Bll.Question;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyMainPage : ContentPage
    {
        private ISurveyManagerService surveyManagerService;
		private IQuestionPageSelector questionPageSelector;

		private ISurveyResourceManager surveyResourceManager;
		private MobileFileProvider FileProvider;

		private SpecialInstructions instructions;
        private string documentUrl;
        /// <summary>
        /// True only when the instructions exist and their verbiage is not blank; the ?. makes null
        /// instructions count as having none.
        /// </summary>
        bool hasSpecialInstructions;

		List<Asset> assetList;
        String WorkOrderNumber = null;
		CfServicesHub serviceHub;

        public SurveyMainPage(ISurveyManagerService sms, 
            ISurveyResourceManager srm, 
            MobileFileProvider mobileFileProvider, 
            string url,
            string workOrderNumber){
            InitializeComponent();
            documentUrl = url;
            FileProvider= mobileFileProvider;
            surveyResourceManager = srm;
            WorkOrderNumber = workOrderNumber;
            surveyManagerService = sms;
            serviceHub = new CfServicesHub();

            // Built from the same service and resource manager that this page holds, so the asset
            // list page works on the same survey state.
            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);

            assetList = new List<Asset>();

            instructions = surveyManagerService.GetSpecialInstructions();
            // With no instructions, the image is hidden, the button is disabled and the label is
            // greyed out below.
            hasSpecialInstructions = !string.IsNullOrWhiteSpace(instructions?.Verbiage);
            SpecialInstructionsImage.IsVisible = hasSpecialInstructions;
            SpecialInstructionsButton.IsEnabled = hasSpecialInstructions;

            AssetListButton.Text = surveyResourceManager.GetResource("assetList");
            SpecialInstructionsLabel.Text = surveyResourceManager.GetResource("specialInstructions");
            SpecialInstructionsLabel.TextColor = hasSpecialInstructions ? Color.White : Color.DimGray;
            DocumentationButton.Text = surveyResourceManager.GetResource("documentation");
            SignatureButton.Text = surveyResourceManager.GetResource("signature");
			
            // These calls read FileProvider, WorkOrderNumber and the service, so they must come
            // after the assignments above.
            UpdateAssetButtonIcon();
            UpdateSignatureButtonIcon();
            EnqueueSurveyImagesDownload();
        }

        private void UpdateAssetButtonIcon(){
            // Overwrites the field, so the asset list page later receives the list from the latest
            // fetch.
            assetList = surveyManagerService.GetAssetList();

            // A blank status counts as unfinished, the same as open, so a single such
            // asset keeps the outstanding icon.
            if (assetList.Any(a => a.Status == AssetStatus.open.ToString() || string.IsNullOrWhiteSpace(a.Status))){
                AssetListIcon.Source = "error_outline_background.svg";
            }
            else{
                AssetListIcon.Source = "check_outline_background.svg";
            }
        }

        private void UpdateSignatureButtonIcon(){
            // Reset to visible first so that a refresh can show the icon again after an earlier
            // call hid it.
            SignatureImage.IsVisible = true;
            // For example, work order "123" gives prefix + "123" + postfix; a null work order
            // number concatenates as an empty string.
            var fileName = CommonStatic.SignatureFileNamePrefix + WorkOrderNumber + CommonStatic.SignatureFileNamePostfix;
            bool signatureReq = surveyManagerService.IsSignatureRequired();

            // There are three outcomes: required but missing gives the error icon, an existing
            // file gives the check icon whether or not it is required, and neither hides the icon.
            if (signatureReq && !FileProvider.FileExists(fileName))
            {
                SignatureImage.Source = "error_outline_background.svg";
                return;
            }
            else if (FileProvider.FileExists(fileName))
            {
                SignatureImage.Source = "check_outline_background.svg";
                return;
            }

            SignatureImage.IsVisible = false;
		}

		public async void OnAssetListClicked(object sender, EventArgs e)
        {
            // The popup stays open until OnAppearing or OnDisappearing pops the whole popup stack.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPage(null), true);
            await Navigation.PushAsync(new SurveyAssetListPage(surveyManagerService, questionPageSelector, surveyResourceManager, assetList));
        }

        public async void OnSpecialInstructionsClicked(object sender, EventArgs e){
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPage(null), true);
            await Navigation.PushAsync(new SurveySpecialInstructionsPage(instructions, surveyResourceManager));
        }

        public async void OnDocumentationClicked(object sender, EventArgs e){
            if (string.IsNullOrEmpty(documentUrl))
            {
                await DisplayAlert("Info", "No document found", "OK");
            }
            else
            {
                // A relative path gets the fixed host and RelUrlBase prepended; the field itself
                // is rewritten, so later clicks see an absolute URL and skip this step.
                if (!documentUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    documentUrl = "https://www.service-portal.example" + CfServicesHub.RelUrlBase + documentUrl;
                }

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPage(null), true);
                await Navigation.PushAsync(new DocVwPage(documentUrl));
            }
        }

        public async void OnSignatureClicked(object sender, EventArgs e){
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPage(null), true);
            await Navigation.PushAsync(new SurveySignaturePage(surveyManagerService, FileProvider, WorkOrderNumber, surveyResourceManager));
        }

        async void EnqueueSurveyImagesDownload(){  
            // Only resources whose Data starts with "ImageId=" are picked; other and blank Data
            // values are ignored.
            List<Resource> imageResources = surveyManagerService?.CurrentResources.Where(x => !string.IsNullOrWhiteSpace(x.Data) && x.Data.StartsWith("ImageId=")).ToList();
            foreach (Resource resource in imageResources){
                // Removes every character except digits and dots, so "ImageId=42" becomes "42"; a
                // result that int.TryParse rejects leaves imageId at 0.
                string resourceDataId = Regex.Replace(resource.Data, "[^0-9.]", "");
                int imageId = 0;
                int.TryParse(resourceDataId, out imageId);

                // The local target is the storage path joined with the lower-cased resource Id,
                // and a download is queued only when that file is absent, so stored images are not
                // fetched again.
                if(!FileProvider.FileExists(System.IO.Path.Combine(FileProvider.StoragePath, resource.Id.ToString().ToLower()))){
					serviceHub.EnqueueSurveyImageDownload(WorkOrderNumber, string.Format("/api/image/file/{0}", imageId),
                                                                                                                                  System.IO.Path.Combine(FileProvider.StoragePath, resource.Id.ToString().ToLower()));
                }          
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Closes the popup that a click handler pushed before it navigated away, once this
            // page is shown again.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync();
            }
            assetList = surveyManagerService.GetAssetList();

            // The icon set here is replaced by UpdateAssetButtonIcon below, which fetches the list
            // again and decides the final icon.
            if (assetList.Any(a => a.Status != AssetStatus.open.ToString()))
            {
                AssetListIcon.Source = "check_outline_background.svg";
            }
            UpdateAssetButtonIcon();
            UpdateSignatureButtonIcon();
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

            // Drops this page's subscription to "DownloadSurveyImages" messages sent by WoDetPage
            // with a string argument.
            MessagingCenter.Unsubscribe<WoDetPage, string>(this, "DownloadSurveyImages");

			// Clears any popup left open as this page leaves view.
			if (PopupNavigation.Instance.PopupStack.Count > 0)
			{
				PopupNavigation.Instance.PopAllAsync();
			}
		}
	}
}
