/*
 * Builds a date question screen entirely in code. It reads the current question and its stored
 * answer from the survey manager service, and shows the question text and a date picker preset to
 * any earlier answer that parses as a date. On Done it passes the chosen date, as a short date
 * string, to SurveyOnDoneClicked. The two services must be assigned before QuestionPageSelector is
 * built and before the current question and property are read, because all of those are read
 * through them.
 */
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Services;
using FieldTech.Bll.Question;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyQuestionDatePage : SurveyContentPage
    {	
        public SurveyQuestionDatePage (ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();
            surveyManagerService = sms;
            surveyResourceManager = srm;

            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);

            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            StackLayout navBar = SurveyCreateNavBarGrid();
            StackLayout containerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            StackLayout topLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start
            };
            StackLayout middleLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            StackLayout bottomLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End
            };

            Label questionVerbiageLabel = new Label
            {
                Margin = new Thickness(20, 10, 20, 10)
            };
            
            // Format "D" shows the current culture's long date pattern, while the answer is saved
            // in the short pattern by the Done command.
            DatePicker questionDatePicker = new DatePicker()
            {
                Format = "D",
                Margin = new Thickness(30, 0, 0, 30)
            };
            
            // The command lambda reads questionDatePicker.Date when tapped, not when built, so the
            // value sent is the user's latest pick. ToShortDateString follows the current culture,
            // and DateTime.TryParse below uses that same culture when it reads the answer back.
            Button doneButton = new Button()
            {
                Text = surveyResourceManager.GetResource("done") ?? "",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#1A3280"),
                HeightRequest = 80,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsVisible = true,
                Margin = new Thickness(20, 0, 20, 10),
                Command = new Command( () => SurveyOnDoneClicked(questionDatePicker.Date.ToShortDateString()))
            };

            // A question with no text hides the label, so its margins add no empty gap to the top
            // area.
            if (!String.IsNullOrEmpty(question.Verbiage))
            {
                questionVerbiageLabel.Text = question.Verbiage;
            }
            else
            {
                questionVerbiageLabel.IsVisible = false;
            }

            // Blank answers skip parsing. An answer that does not parse as a date also leaves the
            // picker at its default date.
            if (!String.IsNullOrWhiteSpace(property.Value))
            {
                if (DateTime.TryParse(property.Value, out DateTime answerDate))
                {
                    questionDatePicker.Date = answerDate;
                }
            }

            // The nav bar and question sit at the top, the picker is centred in the leftover
            // space, and Done stays at the bottom through its End options.
            topLayout.Children.Add(navBar);
            topLayout.Children.Add(questionVerbiageLabel);
            middleLayout.Children.Add(questionDatePicker);
            bottomLayout.Children.Add(doneButton);
            containerLayout.Children.Add(topLayout);
            containerLayout.Children.Add(middleLayout);
            containerLayout.Children.Add(bottomLayout);

            Content = containerLayout;
        }
	}
}
