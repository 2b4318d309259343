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

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionDateTimePage : SurveyContentPage
    {
        /// <summary>
        /// Builds the screen in code, as the date page does, with a time picker beside the date;
        /// Done stores the date and time together.
        /// </summary>
        public SurveyQuestionDateTimePage(ISurveyManagerService sms, ISurveyResourceManager srm)
        {
            InitializeComponent();
            surveyManagerService = sms;
            surveyResourceManager = srm;
            questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);
            question = surveyManagerService.CurrentQuestion;
            property = surveyManagerService.CurrentProperty;

            DatePicker questionDatePicker = new DatePicker { Format = "D", Margin = new Thickness(30, 0, 0, 10) };
            TimePicker questionTimePicker = new TimePicker { Margin = new Thickness(30, 0, 0, 30) };
            if (System.DateTime.TryParse(property.Value, out System.DateTime answer))
            {
                questionDatePicker.Date = answer.Date;
                questionTimePicker.Time = answer.TimeOfDay;
            }

            Button doneButton = new Button
            {
                Text = surveyResourceManager.GetResource("done") ?? "",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#1A3280"),
                HeightRequest = 80,
                FontSize = 20,
                Margin = new Thickness(20, 0, 20, 10),
                Command = new Command(() => SurveyOnDoneClicked((questionDatePicker.Date + questionTimePicker.Time).ToString()))
            };

            Content = new StackLayout
            {
                Children = { SurveyCreateNavBarGrid(), new Xamarin.Forms.Label { Text = question.Verbiage, Margin = new Thickness(20, 10, 20, 10) }, questionDatePicker, questionTimePicker, doneButton }
            };
        }
    }
}
