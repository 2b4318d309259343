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
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyQuestionDateTimePage : ContentPage
    {
        private ISurveyManagerService surveyManagerService;
        private IQuestionPageSelector questionPageSelector;

        /// <summary>
        /// Keeps only the survey service. The screen shows the fixed label from its XAML and
        /// records no answer.
        /// </summary>
        public SurveyQuestionDateTimePage(ISurveyManagerService sms)
        {
            InitializeComponent();
            surveyManagerService = sms;
        }
    }
}
