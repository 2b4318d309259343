/*
 * Covers the pages shown before the main menu: registering, signing in, resetting a password, the
 * location prompt, resuming a saved session and logging out. Each test drives the app through
 * AppSession's phone and reads the dialog text from Screen. Login state is checked in two places:
 * the three files the app writes into the session's data folder, and Globals.UserClaims. Register
 * fills every field of RegisterPage, so one bad argument is enough to make the form refuse.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xunit;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class AuthTests
    {
        /// <summary>
        /// A successful register or sign-in writes all three files, and logout deletes them. A
        /// refused sign-in writes none.
        /// </summary>
        static readonly string[] LoginFiles = { "loginCookie.txt", "loginEmail.txt", "claims.txt" };

        /// <summary>
        /// Before sign-in the root is a plain NavigationPage, so this cast fits only the auth pages
        /// and not the main menu.
        /// </summary>
        static Page Current(Xamarin.Forms.Platform.Android.Phone phone) => ((NavigationPage)phone.Page).CurrentPage;

        static void AssertLoginFiles(AppSession s, bool exist)
        {
            foreach (var file in LoginFiles)
                Assert.Equal(exist, File.Exists(Path.Combine(s.DataDir, file)));
        }

        /// <summary>
        /// Only the theory passes a different first name, and that is the empty one. The last name
        /// and branch ID are fixed and valid, so they never cause a refusal.
        /// </summary>
        static void Register(AppSession s, string email, string confirmEmail, string password, string confirmPassword, string firstName = "Robin")
        {
            var phone = s.Start();
            phone.Tap("Register");
            phone.Type("First name", firstName);
            phone.Type("Last name", "Field");
            phone.Type("Email address", email);
            phone.Type("Confirm email address", confirmEmail);
            phone.Type("Password", password);
            phone.Type("Confirm password", confirmPassword);
            phone.Type("Aff branch ID", "AFF-7");
            phone.Tap("RegisterButton");
        }

        [Fact]
        public void RegisteringThanksTheUserPopsThePageAndWritesTheLoginFiles()
        {
            using var s = new AppSession();
            // A fresh GUID in the address means the new account never matches one the server
            // already has.
            string email = $"robin.{Guid.NewGuid():N}@example.com";
            Register(s, email, email, "Secret12!", "Secret12!");

            Assert.Contains("[dialog] Alert: Registration / Thank you for registering.", s.Screen);
            s.Phone.Answer("OK");
            Assert.IsType<AuthSelectPage>(Current(s.Phone));
            AssertLoginFiles(s, true);
        }

        /// <summary>
        /// Each row breaks exactly one rule. The last row reuses AppSession.Email, which the seed
        /// already holds, so it gets the already-exists message.
        /// </summary>
        [Theory]
        [InlineData("", "robin@example.com", "robin@example.com", "Secret12!", "Secret12!", "No First name found")]
        [InlineData("Robin", "robin@example.com", "robin@example.org", "Secret12!", "Secret12!", "Email addressses don't match")]
        [InlineData("Robin", "robin@example.com", "robin@example.com", "Secret12!", "Secret13!", "Passwords don't match")]
        [InlineData("Robin", "robin.example.com", "robin.example.com", "Secret12!", "Secret12!", "Valid email address must be entered")]
        [InlineData("Robin", "robin@example.com", "robin@example.com", "secret12", "secret12", "Password must meet requirements:")]
        [InlineData("Robin", AppSession.Email, AppSession.Email, "Secret12!", "Secret12!", "An account with this email address already exists.")]
        public void RegisterShowsWhyItRefuses(string firstName, string email, string confirmEmail, string password, string confirmPassword, string message)
        {
            using var s = new AppSession();
            Register(s, email, confirmEmail, password, confirmPassword, firstName);

            Assert.Contains("[dialog] Alert: Registration / " + message, s.Screen);
            // On any refusal RegisterPage stays on top, so the user can correct the form.
            Assert.IsType<RegisterPage>(Current(s.Phone));
        }

        [Fact]
        public void SigningInSavesTheClaimsAndOpensTheWorkOrderList()
        {
            using var s = new AppSession();
            s.SignIn();

            Assert.IsType<MainMasterDetailPage>(s.Phone.Page);
            // The claim comes back from the server's sign-in answer and is stored as the string
            // "True", not a bool.
            Assert.Equal("True", Globals.UserClaims["canuseoffer"]);
            Assert.Contains("Lakeview Market", s.Screen);
            AssertLoginFiles(s, true);
        }

        /// <summary>
        /// An empty address and a badly formed one get different messages, so the two cases take
        /// different checks.
        /// </summary>
        [Theory]
        [InlineData("", AppSession.Password, "This email address and/or password is not valid.  Please try again.")]
        [InlineData("pat.tech", AppSession.Password, "Valid email address must be entered")]
        [InlineData(AppSession.Email, "Wrong1!", "The email address or password is incorrect.")]
        public void SignInShowsWhyItRefuses(string email, string password, string message)
        {
            using var s = new AppSession();
            s.SignIn(email, password);

            Assert.Contains("[dialog] Alert: Authentication / " + message, s.Screen);
            AssertLoginFiles(s, false);
        }

        [Fact]
        public void ForgotPasswordRefusesAnUnknownAddressThenFinishesAndGoesBackToTheRoot()
        {
            using var s = new AppSession();
            var phone = s.Start();
            phone.Tap("Log In");
            phone.Tap("Forgot Password");
            phone.Type("Email address", "nobody@example.com");
            phone.Tap("Reset Password");
            Assert.Contains("[dialog] Alert: Reset Password / Unable to reset password", s.Screen);

            // After OK the reset page is still open, so a known address can be typed into the same
            // field.
            phone.Answer("OK");
            phone.Type("Email address", AppSession.Email);
            phone.Tap("Reset Password");
            Assert.IsType<ResPassFinishPage>(Current(phone));
            phone.Tap("Back");
            Assert.IsType<AuthSelectPage>(Current(phone));
        }

        [Fact]
        public void AuthSelectPageAsksForLocationWithItsReasonWhenLocationIsDenied()
        {
            // A null location unsets FIELDTECH_LOCATION, which the app takes as location being
            // unavailable when AuthSelectPage starts.
            using var s = new AppSession(location: null);
            s.Start();

            Assert.Contains("[dialog] Alert: Need location / For WorkOrder Distances", s.Screen);
        }

        [Fact]
        public void ANewStartWithTheLoginFilesResumesTheSessionWithTheSavedCookie()
        {
            using var s = new AppSession();
            s.SignIn();
            // Clearing the claims in memory means the checks below prove the restart brought them
            // back, rather than seeing what the first sign-in left behind.
            Globals.UserClaims.Clear();

            // With the login files still in the data folder, Start skips AuthSelectPage and opens
            // the main menu directly.
            var phone = s.Start();
            Assert.IsType<MainMasterDetailPage>(phone.Page);
            Assert.Equal("True", Globals.UserClaims["canuseoffer"]);
            phone.Tap("menu");
            phone.Tap("Account Information");
            // Only the server's answer to the saved session fills the email label.
            Assert.Contains("[label] " + AppSession.Email, s.Screen);
        }

        [Fact]
        public void LoggingOutDeletesTheLoginAndTheNextStartShowsAuthSelectPage()
        {
            using var s = new AppSession();
            s.SignIn();
            s.Phone.Tap("menu");
            s.Phone.Tap("Logout");

            Assert.IsType<AuthSelectPage>(Current(s.Phone));
            // Logout empties the claims as well as deleting the files.
            Assert.Empty(Globals.UserClaims);
            AssertLoginFiles(s, false);
            // A fresh Start after logout finds no login files and opens AuthSelectPage.
            Assert.IsType<AuthSelectPage>(Current(s.Start()));
        }
    }
}
