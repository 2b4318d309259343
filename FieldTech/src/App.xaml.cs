/*
 * Picks the app's first page at startup from saved login files, after registering the Syncfusion
 * license. When a stored cookie, email and claims file all exist in the document folder, the saved
 * email goes into the account bucket, claims are reloaded, the ORM is initialized and the work
 * order queue started, and then the master-detail page is shown. Otherwise the user starts on an
 * authentication choice page inside a navigation stack.
 */
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace FieldTech
{
    using FieldTech.Bll;
    using Xamarin.Essentials;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    public partial class App : Application
    {
        public App()
        {
            string key = "YOUR-SYNCFUSION-LICENSE-KEY";
            // Registered before InitializeComponent so it is in place before any XAML-defined
            // Syncfusion control is created.
            SyncfusionLicenseProvider.RegisterLicense(key);
            InitializeComponent();

            // Only a server certificate that passes the platform's checks is accepted.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sentby, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

            // All three files must exist; if any one is missing, the user is sent to sign in
            // again.
            if (File.Exists(Path.Combine(Globals.DocumentDir, "loginCookie.txt")) && File.Exists(Path.Combine(Globals.DocumentDir, "loginEmail.txt")) && File.Exists(Path.Combine(Globals.DocumentDir, CfServicesHub.ClaimFileName)))
            {
                Globals.AccountBucket.Remove("emailAddress");
                Globals.AccountBucket.Add("emailAddress", File.ReadAllText(Path.Combine(Globals.DocumentDir, "loginEmail.txt")));
                // Cleared so the claims loaded next replace any earlier set instead of adding to
                // it.
                Globals.UserClaims.Clear();
                CfServicesHub.LoadUserClaims();
                Dal.Orm.Initialize();
                // Claims and the ORM are set up before the queue starts and before the main page
                // is built.
                WorkOrderQueue.Start();
                MainPage = new MainMasterDetailPage();
            }
            else
            {
                AuthSelectPage authSelectPage = new AuthSelectPage() { Title = "EvraLia Mobile" };
                // Wrapping the page in a NavigationPage lets the sign-in flow push further pages.
                MainPage = new NavigationPage(authSelectPage);
            }
        }

        public static void Debug(
            string message = "HERE",
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string caller = null,
            [CallerFilePath] string file = null)
        {
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
