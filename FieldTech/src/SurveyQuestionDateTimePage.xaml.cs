/*
 * Builds a date-and-time question screen in code, laid out the same way as the date-only page. The
 * current question and its stored answer come from the survey manager service, and a date picker
 * and a time picker are both preset from that answer. On Done the two pickers are joined into one
 * DateTime, and its string form is passed to SurveyOnDoneClicked. The service fields must be set
 * before the selector is built and before the current question and property are read.
 */
using System;
using FieldTech.Bll.Question;
using MILEFEN.Survey.Services;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common;
using Xamarin.Essentials;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.Licensing;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Label = Xamarin.Forms.Label;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionDateTimePage : SurveyContentPage
    {
        /// <summary>
        /// Builds the whole screen in code, as the date page does, with a time picker beside the
        /// date picker; Done stores the date and time together.
        /// </summary>
        public SurveyQuestionDateTimePage(ISurveyManagerService sms, ISurveyResourceManager srm)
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

            // A bottom margin of 10 rather than 30 keeps the date picker close to the time picker
            // beneath it, which carries the 30-unit gap instead.
            DatePicker questionDatePicker = new DatePicker()
            {
                Format = "D",
                Margin = new Thickness(30, 0, 0, 10)
            };

            TimePicker questionTimePicker = new TimePicker()
            {
                Margin = new Thickness(30, 0, 0, 30)
            };

            // At tap time the picker's Date, whose time part is midnight, is added to the time
            // picker's TimeSpan to make one value. For example, a picked day plus 14:30 becomes
            // that day at 14:30:00. Plain ToString uses the current culture's general pattern,
            // which includes the time, so TryParse below can read it back.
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
                Command = new Command(() => SurveyOnDoneClicked((questionDatePicker.Date + questionTimePicker.Time).ToString()))
            };

            if (!String.IsNullOrEmpty(question.Verbiage))
            {
                questionVerbiageLabel.Text = question.Verbiage;
            }
            else
            {
                questionVerbiageLabel.IsVisible = false;
            }

            // There is no blank check here because TryParse returns false for null or empty text,
            // which leaves both pickers at their defaults. A date-only answer parses with a
            // TimeOfDay of zero, so the time picker then shows midnight.
            if (DateTime.TryParse(property.Value, out DateTime answer))
            {
                // Date and TimeOfDay split the single stored value into the separate DateTime and
                // TimeSpan each picker expects.
                questionDatePicker.Date = answer.Date;
                questionTimePicker.Time = answer.TimeOfDay;
            }

            topLayout.Children.Add(navBar);
            topLayout.Children.Add(questionVerbiageLabel);
            // Both pickers share the centred middle area, with the date above the time.
            middleLayout.Children.Add(questionDatePicker);
            middleLayout.Children.Add(questionTimePicker);
            bottomLayout.Children.Add(doneButton);
            containerLayout.Children.Add(topLayout);
            containerLayout.Children.Add(middleLayout);
            containerLayout.Children.Add(bottomLayout);

            Content = containerLayout;
        }
    }
}
