/*
 * Builds a text-answer survey question page in code: a navigation bar and optional question text
 * at the top, a text entry prefilled from the current property's value in the middle, and a done
 * button at the bottom. The question and property are read from the survey manager service when
 * the page is constructed. Pressing done passes the entry's text at that moment to
 * SurveyOnDoneClicked. When the property's visibility claims include the barcode-show tag, a scan
 * button sits beside the entry. Pressing it raises a flag and calls SurveyOnBarcodeButtonClick,
 * and a MessagingCenter subscription copies scanned text into the entry only while that flag is
 * raised. The finalizer removes that subscription.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Services;

using FieldTech.Bll.Question;

using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionTextPage : SurveyContentPage
    {
        /// <summary>
        /// Set only by the barcode button and cleared after one accepted scan result, so a
        /// "BarcodeScanResult" message is used only when this page started the scan.
        /// </summary>
        bool canUseBarcode = false;
        public SurveyQuestionTextPage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();

            // The base-class fields are assigned first because the selector and the question and
            // property lookups below read them.
            surveyManagerService = sms;
            surveyResourceManager = srm;

            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);

            // Captured once here; the label text, the entry's starting value and the barcode
            // decision below all come from these two objects.
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            StackLayout navBar = SurveyCreateNavBarGrid();

            StackLayout pageLayout = new StackLayout 
                                            { 
                                                Orientation = StackOrientation.Vertical,
                                                VerticalOptions = LayoutOptions.FillAndExpand,
                                                HorizontalOptions = LayoutOptions.FillAndExpand
                                            };

            StackLayout topLayout = new StackLayout { 
                                                        Orientation = StackOrientation.Vertical,
                                                        VerticalOptions = LayoutOptions.Start
                                                    };
            StackLayout middleLayout = new StackLayout
                                            {
                                                Orientation = StackOrientation.Vertical,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Margin = new Thickness(20, 10, 20, 10)
                                            };

            // A black background with one unit of padding around the white entry shows as a
            // one-unit black border.
            StackLayout textBorderLayout = new StackLayout {
                                                                BackgroundColor = Color.Black,
                                                                Padding = new Thickness(1),
                                                                HorizontalOptions = LayoutOptions.FillAndExpand
                                                            };


            StackLayout bottomLayout = new StackLayout
                                            {
                                                Orientation = StackOrientation.Vertical,
                                                VerticalOptions = LayoutOptions.End
                                            };

            Label textPageLabel = new Label { Margin = new Thickness(20, 10, 20, 10)};

            Entry textPageEntry = new Entry 
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 45
            };

            // The lookup result falls back to an empty string when the "done" resource returns
            // null.
            Button nextButton = new Button
            {
                Text = surveyResourceManager.GetResource("done") ?? "",
                BackgroundColor = Color.FromHex("#1A3280"),
                TextColor = Color.White,
                HeightRequest = 80,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsVisible = true,
                Margin = new Thickness(20, 0, 20, 10),
                Command = new Command(() => SurveyOnDoneClicked(textPageEntry.Text)),
            };

            StackLayout entryLayout = new StackLayout {  Orientation = StackOrientation.Horizontal };

            ImageButton barcodeImg = new ImageButton    {
                                                            Source = "barcode_scan.png",
                                                            HorizontalOptions = LayoutOptions.End,
                                                            VerticalOptions = LayoutOptions.Center,
                                                            WidthRequest = 45,
                                                            Aspect = Aspect.Fill,
                                                            BackgroundColor = Color.White,

                                                            Command = new Command(() => 
                                                            {
                                                                // The flag is raised before the scan is requested so
                                                                // that the result message sent back is accepted.
                                                                canUseBarcode = true;
                                                                SurveyOnBarcodeButtonClick();
                                                            }),
                                                        };

            // Null or empty verbiage hides the label instead of leaving a blank row.
            if (!string.IsNullOrEmpty(question.Verbiage))
            {
                textPageLabel.Text = question.Verbiage;
            }
            else
            {
                textPageLabel.IsVisible = false;
            }

            // A stored answer is shown for editing; null or empty leaves the entry blank.
            if (!string.IsNullOrEmpty(property.Value))
            {
                textPageEntry.Text = property.Value;
            }

            topLayout.Children.Add(navBar);
            topLayout.Children.Add(textPageLabel);

            textBorderLayout.Children.Add(textPageEntry);
            // The tag is matched by its enum name as a string; without it the barcode button is
            // built but never added, and the bordered entry goes straight into the middle layout.
            if (property.VisibilityClaims.Contains(VisibilityClaimTags.barcodebuttonshow.ToString()))
            {
                entryLayout.Children.Add(textBorderLayout);
                entryLayout.Children.Add(barcodeImg);
                middleLayout.Children.Add(entryLayout);
            }
            else
            {
                middleLayout.Children.Add(textBorderLayout);
            }
            

            bottomLayout.Children.Add(nextButton);

            pageLayout.Children.Add(topLayout);
            pageLayout.Children.Add(middleLayout);
            pageLayout.Children.Add(bottomLayout);

            Content = pageLayout;

            // The handler closes over the local entry, so the scanned text reaches the entry
            // without a field.
            MessagingCenter.Subscribe<BarcodeScanPage, string>(this, "BarcodeScanResult", (sender, scanText) =>
            {
                if (canUseBarcode && !string.IsNullOrEmpty(scanText)) //aslo adding "canUseBarcode" to avoid scanned barcode value gettings populated to the text fiels after exiting the barcode scan page.
                {
                    textPageEntry.Text = scanText;
                    // Clearing the flag means any later message is ignored until the button is
                    // pressed again.
                    canUseBarcode = false;
                }
            });
        }
        /// <summary>
        /// A finalizer runs only when the garbage collector reclaims the page, not when the page is
        /// navigated away from.
        /// </summary>
        ~SurveyQuestionTextPage()
        {
            UnwireRemoteMessages();
        }
        private void UnwireRemoteMessages()
        {
            // Removes only this page's subscription to the message from BarcodeScanPage senders.
            MessagingCenter.Unsubscribe<BarcodeScanPage, string>(this, "BarcodeScanResult");
        }
    }
}
