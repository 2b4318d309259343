/*
 * Builds a free-text question page in code. It reads the current question and its stored property
 * from the survey manager service. The question text sits above a 400-unit editor, pre-filled with
 * any saved answer, and a done button sits below. Pressing the button hands the editor's text to
 * SurveyOnDoneClicked. The services must be assigned first, because the lines after them read
 * these fields.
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
    public partial class SurveyQuestionMultilinePage : SurveyContentPage
    {
        public SurveyQuestionMultilinePage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();

            // Stored before anything else because the selector and the CurrentQuestion and
            // CurrentProperty reads below go through these fields.
            surveyManagerService = sms;
            surveyResourceManager = srm;

            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            StackLayout navBar = SurveyCreateNavBarGrid();

            StackLayout mainStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand};
            StackLayout topStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start };
            StackLayout middleStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(20, 10, 20, 10) };
            // The black container's 1-unit padding shows as a thin border around the white editor
            // it holds.
            StackLayout entryBorderStack = new StackLayout { BackgroundColor = Color.Black,Padding = new Thickness(1)};
            StackLayout bottomStack = new StackLayout {Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.EndAndExpand };

            Label label = new Label { Margin = new Thickness(20, 10, 20, 10) };
            Editor multiEditor = new Editor {HeightRequest = 400, BackgroundColor = Color.White};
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
                    // The text is read when the button is pressed, not when the page is built, so
                    // what the user typed is what gets submitted.
                    SurveyOnDoneClicked(multiEditor.Text);
                })
            };

            // Scrolling keeps the fixed-height editor reachable when the screen is too short to
            // show it whole.
            ScrollView middleScroll = new ScrollView
            {
                Content = middleStack
            };

            if (!String.IsNullOrEmpty(question.Verbiage))
            {
                label.Text = question.Verbiage;
            }
            else
            {
                // Hidden rather than left blank so the label's margins take no space.
                label.IsVisible = false;
            }

            if (!String.IsNullOrEmpty(property.Value))
            {
                // A null or empty stored value leaves the editor blank.
                multiEditor.Text = property.Value;
            }

            topStack.Children.Add(navBar);
            topStack.Children.Add(label);
            entryBorderStack.Children.Add(multiEditor);
            middleStack.Children.Add(entryBorderStack);
            bottomStack.Children.Add(doneButton);

            mainStack.Children.Add(topStack);
            mainStack.Children.Add(middleScroll);
            mainStack.Children.Add(bottomStack);
            // Replaces any content InitializeComponent loaded from XAML with the layout built
            // here.
            Content = mainStack;
        }
    }
}
