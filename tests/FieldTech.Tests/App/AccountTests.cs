/*
 * Drives the signed-in app through its side menu and checks three things. Account Information
 * shows the server's values for the account and keeps an edited first name after the page is left.
 * The GPS slider stores a radius that the next offer request uses. The menu footer opens the terms
 * page and asks the phone to open the terms site.
 */
using FieldTech.Bll;
using Xunit;

namespace FieldTech.Tests.App
{
    /// <summary>
    /// Grouped with the other app tests that reset the static Globals and the process environment
    /// variables in AppSession.
    /// </summary>
    [Collection("Globals")]
    public class AccountTests
    {
        [Fact]
        public void AccountInformationShowsTheServersNamesAndSavesChangedOnes()
        {
            using var s = new AppSession();
            var phone = s.SignIn("sam.helper@example.com", "FieldTech2!");
            phone.Tap("menu");
            phone.Tap("Account Information");
            // The label holds the address that was signed in with, so the page was filled for this
            // second seeded account and not the default one.
            Assert.Contains("[label] sam.helper@example.com", s.Screen);

            phone.Type("First Name", "Samuel");
            phone.Tap("Save");
            // Going to Work Orders and back means the name is checked after the page was left, not
            // only as text still sitting in its entry.
            phone.Tap("menu");
            phone.Tap("Work Orders");
            phone.Tap("menu");
            phone.Tap("Account Information");
            Assert.Contains("[entry] First Name = Samuel", s.Screen);
            // The log holds everything the phone showed, so no "[dialog]" in it means the save
            // raised no alert at any point.
            Assert.DoesNotContain("[dialog]", s.Log.ToString());
        }

        [Fact]
        public void TheGpsSliderSetsTheUserRadiusThatTheNextOfferRequestUses()
        {
            // About 21 miles east of the seeded offers in Chicago.
            using var s = new AppSession("41.9,-87.25");
            var phone = s.SignIn();
            phone.Tap("menu");
            phone.Tap("Offers");
            // At the default radius none of the seeded offers, about 21 miles away, is close
            // enough to be listed.
            Assert.DoesNotContain("[row 0]", s.Screen);

            phone.Tap("menu");
            phone.Tap("GPS");
            phone.Type("slider", "32");
            // The slider value 32 is stored as "30", so the setting is not the raw slider value.
            Assert.Equal("30", Settings.GetKey<string>("Radius"));
            phone.Tap("Offers");
            Assert.Contains("[row 0]", s.Screen);
        }

        [Fact]
        public void TheMenuFooterOpensTheTermsOfUsage()
        {
            using var s = new AppSession();
            var phone = s.SignIn();
            phone.Tap("menu");
            phone.Tap("Terms of Usage");

            // The page on screen is the top of the navigation stack inside the menu's Detail.
            Assert.IsType<TouPage>(((Xamarin.Forms.NavigationPage)((Xamarin.Forms.MasterDetailPage)phone.Page).Detail).CurrentPage);
            Assert.Contains("[phone] open https://www.terms-provider.example/tou/", s.Screen);
        }
    }
}
