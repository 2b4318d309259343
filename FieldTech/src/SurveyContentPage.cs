/*
 * Base page for survey question screens that moves the user through a survey by swapping modal
 * pages. Forward and back actions ask the survey manager service for the next or previous
 * question, pop the current modal page, and send a "PushNavModalNoTransition" message carrying the
 * page the selector picks for that question's type. Reaching the end of the survey, or going back
 * from the asset list path, pops the page and sends "RefreshAssetList2" instead. The shared
 * fields, above all question, must be set before the done handler or the nav bar builder runs,
 * since both read from question.
 */
using System;
using MILEFEN.Survey.Language;
using MILEFEN.Survey.Common.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using MILEFEN.Survey.Services;
using FieldTech.Bll.Question;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;

namespace FieldTech
{
    public class SurveyContentPage : ContentPage
    {
        /// <summary>
        /// Set from outside; holds the survey position that NextQuestion, PreviousQuestion and
        /// UpdateCurrentProperty move or change.
        /// </summary>
        public ISurveyManagerService surveyManagerService;
        public IQuestionPageSelector questionPageSelector;
        public ISurveyResourceManager surveyResourceManager;
        /// <summary>
        /// The question this page shows; the done handler reads its Validation and the nav bar
        /// reads its Title.
        /// </summary>
        public Question question;
        public Property property;
        /// <summary>
        /// Async void, so callers can't await the modal push or catch its errors.
        /// </summary>
        public async void SurveyOnBarcodeButtonClick()
        {
            await Navigation.PushModalAsync(new BarcodeScanPage());
        }

        /// <summary>
        /// An optional updateProperty is passed to UpdateCurrentProperty before validation, so
        /// Validate sees the new value.
        /// </summary>
        public async void SurveyOnDoneClicked(string updateProperty=null)
        {
            if (!updateProperty.IsNull())
            {
                surveyManagerService.UpdateCurrentProperty(updateProperty);
            }

            // Validation runs only when the question has a validation; an empty message means it
            // passed, and any other message is shown while the user stays on this page.
            if (!question.Validation.IsNull())
            {
                var message =surveyManagerService.Validate();
                if (message != string.Empty)
                {
                    await DisplayAlert("Alert", message, "OK");
                    return;
                }
            }
            // The survey moves forward only after validation has passed or been skipped.
            var nextquestion = surveyManagerService.NextQuestion();
            // If there is none, then we've reached the end of the survey
            if (nextquestion.IsNull())
            {
                await Navigation.PopModalAsync(false);
                MessagingCenter.Send(this, "RefreshAssetList2");
                return;
            }

            // Otherwise, we push the next page
            var nav = questionPageSelector.SelectPage(nextquestion.Type);
            // The current page is popped without animation before the next page is requested, so
            // the two modals don't stack.
            await Navigation.PopModalAsync(false);
            MessagingCenter.Send(this, "PushNavModalNoTransition", nav);
        }

        /// <summary>
        /// Builds the blue top bar, with a back arrow on the left and the question title beside it,
        /// bold and truncated at the tail. The returned stack is what callers place in their own
        /// layout.
        /// </summary>
        public StackLayout SurveyCreateNavBarGrid()
        {
            var GridSurvey = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 0, 0, 0)
            };

            GridSurvey.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var surveyMainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var topNavStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#1A3280"),
                HeightRequest = 50,
                MinimumHeightRequest = 50,
            };

            var surveyTopBarStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(3, 0, 0, 0) };

            var surveyLabelBackStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start };

            var surveyLabelTopbarStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand };

            var surveyLabelTopBar = new Label
            {
                Text = question.Title ?? string.Empty,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 10, 0),
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Tapping the arrow runs the same back logic as the hardware back button.
            var surveyBack = new ImageButton
            {
                Source = "arrow_back_white.png",
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(20, 0, 25, 0),
                BackgroundColor = Color.FromHex("#1A3280"),
                Command = new Command(() => SurveyOnModalBackClicked())
            };

            surveyLabelBackStack.Children.Add(surveyBack);

            surveyLabelTopbarStack.Children.Add(surveyLabelTopBar);

            surveyTopBarStack.Children.Add(surveyLabelBackStack);

            surveyTopBarStack.Children.Add(surveyLabelTopbarStack);

            topNavStack.Children.Add(surveyTopBarStack);

            surveyMainStack.Children.Add(topNavStack);

            GridSurvey.Children.Add(surveyMainStack, 0, 0);

            return surveyMainStack;
        }

        public async void SurveyOnModalBackClicked()
        {
            // This is the old asset page
            if (surveyManagerService.IsPreviousAssetList)
            {
                // On the asset list path the user must confirm, since going back discards unsaved
                // progress; answering "No" leaves the page and the survey position untouched.
                var result = await DisplayAlert("Alert", "Are you sure you want to go back? Any unsaved progress will be lost.", "Yes", "No");
                if (result)
                {
                    // The survey position steps back before the page closes, and then the asset
                    // list is asked to refresh.
                    surveyManagerService.PreviousQuestion();
                    await Navigation.PopModalAsync();
                    MessagingCenter.Send<SurveyContentPage>(this, "RefreshAssetList2");
                }
                return;
            }

            // Otherwise, we pop the page and push the previous question's page
            var prevQ = surveyManagerService.PreviousQuestion();
            // Pops the current page without animation, then asks for the previous question's page
            // in its place.
            await Navigation.PopModalAsync(false);
            var nav = questionPageSelector.SelectPage(prevQ.Type);
            MessagingCenter.Send(this, "PushNavModalNoTransition", nav);
        }

        // Handles the back button on UWP / droid
        protected override bool OnBackButtonPressed()
        {
            SurveyOnModalBackClicked();
            // Returning true stops the platform's default back action, so the page stack changes
            // only through the survey logic above.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Keeps the iOS layout inside the safe area, clear of the status bar and notches.
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
