/*
 * Covers the offer list, map, detail and accept/decline pages against the server's seeded offers
 * near the default location. OpenOffers signs in and picks the menu's second row. Shown walks
 * through the menu, navigation and tab containers to the page actually on screen.
 * FIELDTECH_OFFLINE and FIELDTECH_LOCATION are switched between taps to produce the app's refresh
 * messages. A separate HttpClient signed in as the second seeded account takes an offer first, so
 * the server refuses the phone's accept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using FieldTech.Server;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xunit;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    /// <summary>
    /// The offers of the server's seed near the phone: 2001 and 2005 Open, 2002 Open with branch BR-12, 2003 Accepted
    /// at 2005's place; 2004 lies outside the radius. Only the accept/decline test changes them (2001, 2002, 2005).
    /// </summary>
    [Collection("Globals")]
    public class OfferTests
    {
        static Phone OpenOffers(AppSession session)
        {
            var phone = session.SignIn();
            phone.Tap("menu");
            // Row 1 of the menu opens the offers.
            phone.Row(1);
            return phone;
        }

        /// <summary>The page the screen shows: the menu's detail, the current tab or the pushed page.</summary>
        static Page Shown(Page page) =>
            page is MasterDetailPage masterDetail ? Shown(masterDetail.Detail) : page is IPageContainer<Page> container ? Shown(container.CurrentPage) : page;

        [Fact]
        public void OfferListShowsNearbyOffersByStatusWithFiltersSearchAndRefreshMessages()
        {
            using var session = new AppSession();
            var phone = session.SignIn();
            // Going offline only after sign-in means it is the offers request that fails.
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", "1");
            phone.Tap("menu");
            phone.Row(1);
            Assert.Contains("No internet/network access. Unable to retrieve offers.", phone.Show());
            phone.Answer("Close");
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", null);
            phone.Tap("menu");
            phone.Row(1);
            string screen = phone.Show();
            Assert.DoesNotContain("Naperville Books", screen);
            // An Available offer is listed before the Pending one, which checks the grouping by
            // status.
            Assert.True(screen.IndexOf("Randolph Coworking") < screen.IndexOf("West Loop Gym | 1.25 mi | Plumbing | Pending"));

            phone.Tap("Pending");
            Assert.DoesNotContain("Available |", phone.Show());
            phone.Tap("All");
            phone.Type("Search", "coworking");
            // The lower-case search still finds "Randolph Coworking", so the search ignores case.
            Assert.Contains("[row 0] sla_6.svg | Randolph Coworking", phone.Show());
            Assert.DoesNotContain("[row 1]", phone.Show());

            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", "1");
            phone.Tap("refresh");
            Assert.Contains("No internet/network access. Unable to retrieve offers.", phone.Show());
            phone.Answer("Close");
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", null);
            // With the network back but the location unset, the refresh reports the location
            // problem instead.
            Environment.SetEnvironmentVariable("FIELDTECH_LOCATION", null);
            phone.Tap("refresh");
            Assert.Contains("Phone location is disabled or unavailable, please enable to retrieve Offers.", phone.Show());
            phone.Answer("Close");
        }

        [Fact]
        public void OfferMapPinsEachOfferByStatusApartWhenSharingAPlaceAndOpensItsDetails()
        {
            using var session = new AppSession();
            var phone = OpenOffers(session);
            phone.Tap("Map");
            var map = Shown(phone.Page).FindByName<Map>("map");
            var coworking = map.Pins.Single(pin => (string)pin.Tag == "2005");
            var gym = map.Pins.Single(pin => (string)pin.Tag == "2003");
            // 2005 and 2003 are at the same place, and each pin's colour follows its offer's
            // status.
            Assert.Equal("Google_Maps_pin_black_100x175.png", coworking.Icon.BundleName);
            Assert.Equal("Google_Maps_pin_orange_100x175.png", gym.Icon.BundleName);
            Assert.Equal(41.8845, coworking.Position.Latitude, 6);
            // The two latitudes differ by 0.00006, so the shared place still shows two separate
            // pins.
            Assert.Equal(41.88456, gym.Position.Latitude, 6);
            Assert.Contains("[pin] West Loop Gym | Google_Maps_pin_orange_100x175.png", phone.Show());

            phone.Tap("Available");
            phone.Type("Search", "lights");
            // The Available tab together with the "lights" search leaves only 2005 on the map.
            Assert.Equal("2005", map.Pins.Single().Tag);
            phone.Tap("Randolph Coworking");
            Assert.IsType<OfferDetailPage>(Shown(phone.Page));
            Assert.Contains("Randolph Coworking", phone.Show());
        }

        [Fact]
        public void OfferDetailsShowCautionWhenAcceptedBranchOnlyWithClaimAndDirections()
        {
            using var session = new AppSession();
            var phone = OpenOffers(session);
            phone.Tap("West Loop Gym");
            string screen = phone.Show();
            Assert.Contains("[label] Pending", screen);
            Assert.Contains("[label] CAUTION", screen);
            Assert.DoesNotContain("[button] Accept", screen);
            Assert.DoesNotContain("Offer Expiration", screen);

            phone.Tap("gps.svg");
            var console = Console.Out;
            var opened = new StringWriter();
            Console.SetOut(opened);
            // Directions writes its "[phone] open" line to Console. A separate writer captures
            // that line alone, and finally puts the session's log writer back even if the tap
            // throws.
            try { phone.Tap("Directions.svg"); } finally { Console.SetOut(console); }
            Assert.Contains("[phone] open geo:41.8845,-87.6525?q=41.8845,-87.6525(West Loop Gym)", opened.ToString());

            phone.Back();
            phone.Back();
            phone.Tap("Lincoln Park Clinic");
            Assert.Contains("North Side Branch", phone.Show());
            phone.Back();
            // Once this claim is "False", the next detail page opened hides the branch.
            Globals.UserClaims["canseealloffers"] = "False";
            phone.Tap("Lincoln Park Clinic");
            Assert.DoesNotContain("Branch", phone.Show());
        }

        [Fact]
        public void DecliningOrAcceptingRefreshesTheListAndARefusalShowsTheServerText()
        {
            using var session = new AppSession();
            var phone = OpenOffers(session);
            phone.Tap("Wicker Park Bakery");
            phone.Tap("Decline");
            phone.Type("NoteEditor", "Too far today");
            phone.Tap("Yes");
            Assert.DoesNotContain("Wicker Park Bakery", phone.Show());

            phone.Tap("Lincoln Park Clinic");
            phone.Tap("Accept");
            // Going offline after Accept has opened its page means only the Yes tap's request
            // fails.
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", "1");
            phone.Tap("Yes");
            Assert.Contains("Alert: Error / No internet/network access. Unable to retrieve offers.", phone.Show());
            phone.Answer("Close");
            Assert.IsType<OfferActionPage>(Shown(phone.Page)); // nothing was sent, so the page stays for another try
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", null);
            phone.Tap("Yes");
            // An offer accepted by this technician is then listed as Pending.
            Assert.Contains("Lincoln Park Clinic | 3.51 mi | Door Repair | Pending", phone.Show());

            phone.Tap("Randolph Coworking");
            phone.Tap("Accept");
            // Another technician takes the offer first.
            using (var other = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(AppSession.ServerUrl + CfServicesHubServer.RelUrlBase + "/") })
            {
                // Its own cookie container keeps this client's sign-in apart from the phone's
                // session.
                other.PostAsync("Account/Login", new FormUrlEncodedContent(new[] { KeyValuePair.Create("Email", "sam.helper@example.com"), KeyValuePair.Create("Password", "FieldTech2!") })).Result.EnsureSuccessStatusCode();
                other.PostAsync("Api/mobileoffer/acceptoffer/2005", null).Result.EnsureSuccessStatusCode();
            }
            phone.Tap("Yes");
            // The server's refusal text is shown in the alert unchanged.
            Assert.Contains("Alert: Error / Error: offer 2005 has already been taken.", phone.Show());
            phone.Answer("OK");
        }
    }
}
