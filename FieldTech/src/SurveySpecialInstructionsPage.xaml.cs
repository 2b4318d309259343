/*
 * Shows a survey's special-instruction text with a localized title and button label, and on Done
 * pushes a popup and then pops itself off the navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Common.Interfaces;
using Rg.Plugins.Popup.Services;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveySpecialInstructionsPage : ContentPage
    {
        /* Localize the UI text */
        ISurveyResourceManager surveyResourceManager;

        public SurveySpecialInstructionsPage(SpecialInstructions instructions, ISurveyResourceManager srm)
        {
            InitializeComponent();

            // The resource manager gives localized strings by key, here "specialInstructions" and
            // "done".
            surveyResourceManager = srm;

            Title = surveyResourceManager.GetResource("specialInstructions");
            SpecialInstructionsDoneButton.Text = surveyResourceManager.GetResource("done");
            SpecialInstructionsLabel.Text = instructions.Verbiage;
        }

        public async void OnSpecialInstructionsDoneClicked(object sender, EventArgs e)
        {
            // The animated popup push is awaited before the page is popped, so the two steps run
            // in that order.
            await PopupNavigation.Instance.PushAsync(new PopupPage(null), true);
            await Navigation.PopAsync();
        }
    }
}
