/*
 * Lets a field user draw a signature, confirm a name and store the drawing as a file for one work
 * order, which is then queued for upload. The constructor builds the file name, loads any saved
 * signature for editing and hooks the editor's save and edit events. Done either deletes the file,
 * when the pad was cleared and left untouched, or starts the editor's save. The save handler then
 * asks for a name, writes the file, queues the upload and leaves the page. The ClearClicked and
 * IsEdited flags carry state between Clear, the edit event and Done.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MILEFEN.Survey.Common;
using FieldTech.Bll;
using static MILEFEN.Survey.Common.CommonStatic;
using MILEFEN.Survey.Services;
using MILEFEN.Survey.Common.Interfaces;
using Rg.Plugins.Popup.Services;

namespace FieldTech
{
    public partial class SurveySignaturePage : ContentPage
    {
        readonly ISurveyManagerService surveyManagerService;
        readonly ISurveyResourceManager surveyResourceManager;
        readonly MobileFileProvider FileProvider;
        readonly string WorkOrderNumber;
        readonly string SignatureFileName;

        /// <summary>
        /// ClearClicked is set by Clear and reset only on Done's delete path. IsEdited is set by
        /// the editor's edit event and reset after the blank background is added.
        /// </summary>
        bool ClearClicked = false;
        bool IsEdited = false;

        #region Constructors

        public SurveySignaturePage(ISurveyManagerService sms, MobileFileProvider mobileFileProvider, string workOrderNumber, ISurveyResourceManager srm)
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);

            WorkOrderNumber = workOrderNumber;
            FileProvider = mobileFileProvider;
            surveyManagerService = sms;
            surveyResourceManager = srm;
            // There is one file name per work order, so a later save replaces the earlier
            // signature for the same number.
            SignatureFileName = SignatureFileNamePrefix + WorkOrderNumber + SignatureFileNamePostfix;

            Title = surveyResourceManager.GetResource("addSignature") ?? "";
            SignatureClearButton.Text = surveyResourceManager.GetResource("clear") ?? "";
            SignatureDoneButton.Text = surveyResourceManager.GetResource("done") ?? "";

            //Set default clear
            editor.ToolbarSettings.IsVisible = false;
            editor.EnableZooming = false;
            editor.Reset();

            //Load the image into signature pad for editing on every entry of the signature page
            if (FileProvider.FileExists(SignatureFileName))
            {
                editor.Source = Path.Combine(FileProvider.StoragePath, SignatureFileName);
            }

            // The pen is armed only after the timer in StartPen fires, not right away.
            StartPen();


            editor.ImageSaving += async (sender, args) =>
            {
                // This stops the editor's own save; the handler writes the stream through
                // FileProvider below instead.
                args.Cancel = true;//'This is required

                //ensure this is not a reset
                var signatureStream = args.Stream;
                if (signatureStream.IsNull())
                {
                    return;
                }

                string name = await DisplayPromptAsync("", surveyResourceManager.GetResource("signatureConfirmName") ?? "", surveyResourceManager.GetResource("ok") ?? "", surveyResourceManager.GetResource("cancel") ?? "", surveyResourceManager.GetResource("enterYourName") ?? "", -1, Keyboard.Chat);

                // Cancel (null) always aborts. An empty name aborts only when a signature is
                // required; otherwise the empty name is saved.
                switch (name)
                {
                    //null is triggered only if the user hit canel, so return
                    case null:
                        return;
                    //An empty string is triggered when the user clicks OK and nothing has been entered:
                    case string s when s == string.Empty && surveyManagerService.IsSignatureRequired():
                        await DisplayAlert("Alert", "Signature is required, you must enter something into the NAME prompt to save the captured signature.", "OK");
                        return;
                }

                surveyManagerService.SaveSignatureName(name);

                // The whole image is copied into a byte array before the old file is deleted.
                byte[] signatureBytes = ReadAllBytes(signatureStream);

                var imageStream = new MemoryStream(signatureBytes);
                // The old file is deleted first so SaveFile writes a fresh copy under the same
                // name.
                FileProvider.DeleteFile(SignatureFileName);
                FileProvider.SaveFile(imageStream, SignatureFileName);

                //Queue the signature file for upload
                CfServicesHub cfServicesHub = new CfServicesHub();
                cfServicesHub.EnqueueSignatureUpload(WorkOrderNumber, SignatureFileName, name, Path.Combine(FileProvider.StoragePath, SignatureFileName));

                // A popup is shown and then this page is closed, returning to the caller.
                await PopupNavigation.Instance.PushAsync(new PopupPage(null));
                await Navigation.PopAsync();
            };

            // Any edit after the blank background marks the pad as changed, so Done saves rather
            // than deletes.
            editor.ImageEdited += (sender, args) => { IsEdited = true; };
        }

        #endregion

        #region Methods

        //Method to create a background blank white image for saving purposes
        void CreateBlankBackgroundImage()
        {
            // The editor's current size lets the rectangle cover the whole pad. Zero opacity keeps
            // it invisible.
            var height = editor.Height;
            var width = editor.Width;

            editor.AddShape(Syncfusion.SfImageEditor.XForms.ShapeType.Rectangle,
                new Syncfusion.SfImageEditor.XForms.PenSettings
                {
                    Color = Color.White,
                    Mode = Syncfusion.SfImageEditor.XForms.Mode.Stroke,
                    Opacity = 0,
                    Bounds = new Rectangle(0, 0, width, height),
                });

            // This is cleared after adding the shape, so the rectangle itself does not count as a
            // user edit.
            IsEdited = false;
        }

        //This is a hack to get the user signature into continuous drawing mode which is required for Syncfusion SignaturePad.
        public void StartPen()
        {
            // The callback returns false, so the timer fires once, 500 ms later, and adds a black
            // Path shape that puts the editor into freehand drawing.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                editor.AddShape(Syncfusion.SfImageEditor.XForms.ShapeType.Path, new Syncfusion.SfImageEditor.XForms.PenSettings
                {
                    Color = Color.Black,
                });

                return false;
            });
        }

        public async void OnSignatureDoneClicked(object sender, EventArgs e)
        {
            //When controls cleared, no edit will happen and then it should be blank image
            if (!IsEdited && ClearClicked)
            {
                //Reset cleared flag
                ClearClicked = false;
                // Clear followed by Done with no drawing removes the stored signature without a
                // name prompt or upload.
                FileProvider.DeleteFile(SignatureFileName);
                await Navigation.PopAsync();

                return;
            }

            //The image saving event will be invoked after this method
            editor.Save(SignatureFileNamePostfix, Size.Zero);
        }

        /// <summary>
        /// Reset drops the current drawing, so the background and the pen are added again, in that
        /// order.
        /// </summary>
        public void OnSignatureClearClicked(object sender, EventArgs e)
        {
            ClearClicked = true;
            editor.Reset();
            CreateBlankBackgroundImage();
            StartPen();
        }

        //Convert Stream to a byte array
        private static byte[] ReadAllBytes(Stream input)
        {
            // ToArray on a MemoryStream returns its whole content whatever the position; other
            // streams are copied from their current position.
            if (input is MemoryStream)
            {
                return ((MemoryStream)input).ToArray();
            }

            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        #endregion

        #region Landscape/Portrait Mode
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The message names must match the subscribers' strings exactly, or the orientation
            // change is silently skipped.
            MessagingCenter.Send(this, "SetLandscape");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "SetPortait");
        }
        #endregion
    }
}
