/*
 * Signs the user out as soon as this popup appears: it clears in-memory account and claim data,
 * deletes three files from the document directory, resets the work-order pull flag, and swaps the
 * app's root page.
 */
using System.Xml.Serialization;
using Xamarin.Essentials;

namespace FieldTech
{
    using System.IO;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;

    /// <summary>
    /// The logout page.
    /// </summary>
    public partial class LogoutPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogoutPage"/> class.
        /// </summary>
        public LogoutPage()
        {
            this.InitializeComponent();
        }

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Globals.AccountBucket.Clear();
            Globals.UserClaims.Clear();
            // File.Delete raises no error when a file is already absent, so logging out twice is
            // harmless.
            File.Delete(Path.Combine(Globals.DocumentDir, "loginCookie.txt"));
            File.Delete(Path.Combine(Globals.DocumentDir, "loginEmail.txt"));
            File.Delete(Path.Combine(Globals.DocumentDir, Bll.CfServicesHub.ClaimFileName));
            MainPage.HasPulledWorkOrdersOnce = false;
            // Replacing the root page discards the old navigation stack, so back navigation cannot
            // return to signed-in pages.
            Application.Current.MainPage = new NavigationPage(new AuthSelectPage() { Title = "Commercial Fire Mobile" });
        }
    }
}
