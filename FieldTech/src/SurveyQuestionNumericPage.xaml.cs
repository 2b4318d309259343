/*
 * Builds a numeric question page in code, with the same setup order as the free-text page:
 * services first, then the selector, the current question and the current property. The question
 * text sits above a single-line entry that is pre-filled with any saved value, and a done button
 * sits at the bottom. Pressing the button passes the entry's raw text to SurveyOnDoneClicked.
 */
using System;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Services;
using FieldTech.Bll.Question;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionNumericPage : SurveyContentPage
    {
        public SurveyQuestionNumericPage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();

            surveyManagerService = sms;
            surveyResourceManager = srm;

            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            StackLayout navBar = SurveyCreateNavBarGrid();

            StackLayout mainStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};
            StackLayout topStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start };
            // CenterAndExpand gives the middle area the spare height, which centres the entry and
            // pushes the button area to the bottom.
            StackLayout middleStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(20, 10, 20, 10) };
            // The black container's 1-unit padding draws a thin border around the white entry.
            StackLayout entryBorderStack = new StackLayout { BackgroundColor = Color.Black,Padding = new Thickness(1)};
            StackLayout bottomStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.End };

            Label label = new Label { Margin = new Thickness(20, 10, 20, 10) };
            // Keyboard.Numeric only chooses the on-screen keyboard. The page parses nothing, so
            // the text string goes out as typed.
            Entry numericEntry = new Entry { Keyboard = Keyboard.Numeric, BackgroundColor = Color.White };
            Button doneButton = new Button
            {
                Text = surveyResourceManager.GetResource("done") ?? "",
                BackgroundColor = Color.FromHex("#1A3280"),
                HeightRequest = 80,
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsVisible = true,
                Margin = new Thickness(20, 0, 20, 10),
                Command = new Command(() =>
                {
                    // Reads the entry at press time, so edits made after the page opened are
                    // included.
                    SurveyOnDoneClicked(numericEntry.Text);
                })
            };

            if (!String.IsNullOrEmpty(question.Verbiage))
            {
                label.Text = question.Verbiage;
            }
            else
            {
                // Hiding the label when there is no verbiage also removes the space its margins
                // would take.
                label.IsVisible = false;
            }

            if (!String.IsNullOrEmpty(property.Value))
            {
                // A null or empty stored value leaves the entry blank for fresh input.
                numericEntry.Text = property.Value;
            }


            topStack.Children.Add(navBar);
            topStack.Children.Add(label);
            entryBorderStack.Children.Add(numericEntry);
            middleStack.Children.Add(entryBorderStack);
            bottomStack.Children.Add(doneButton);

            mainStack.Children.Add(topStack);
            mainStack.Children.Add(middleStack);
            mainStack.Children.Add(bottomStack);
            // Overrides any XAML-loaded content with the layout built above.
            Content = mainStack;
        }
    }
}
