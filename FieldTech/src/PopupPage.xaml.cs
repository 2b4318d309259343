/*
 * Builds a popup page whose button shows the given message, or a default waiting text when none is
 * passed.
 */
using Rg.Plugins.Popup.Pages;

namespace FieldTech
{
    public partial class PopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopupPage(string message = null)
        {
            InitializeComponent();

            // Only null selects the default text; an empty string is shown as given.
            if (message != null)
            {
                PopupMessageButton.Text = message;
            }
            else
            {
                PopupMessageButton.Text = "Please wait...";
            }
          
        }

    }
}
