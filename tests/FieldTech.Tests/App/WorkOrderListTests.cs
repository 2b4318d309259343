/*
 * Runs the work-order list and its detail page on a simulated phone through AppSession. The tests
 * cover the rows listed near the phone's location, the error when there is no location, the filter
 * buttons and search, a scanned barcode appended to the search, a row opening its details, a
 * decimal-comma culture, and the links the details open. Rows turns a screen dump into one string
 * per "[row n]" line, so the tests compare rows as fields split by " | ".
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FieldTech.Dal;
using FieldTech.Tables;
using FieldTech.ViewModel;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class WorkOrderListTests
    {
        /// <summary>
        /// The casts assume the signed-in shell, a MasterDetailPage whose Detail is a
        /// NavigationPage.
        /// </summary>
        static Page Top(Phone phone) => ((NavigationPage)((MasterDetailPage)phone.Page).Detail).CurrentPage;

        static string[] Rows(string screen) =>
            screen.Split('\n').Where(line => line.StartsWith("[row ")).Select(line => line.Substring(line.IndexOf(']') + 2).Trim()).ToArray();

        [Fact]
        public void MainPageListsTheOrdersNearThePhoneAndSavesTheirSurveys()
        {
            using var s = new AppSession();
            var rows = Rows(s.SignIn().Show());

            // Four orders are listed; the expected text pads the distance to six characters ("
            // 0.8 mi").
            Assert.Equal(4, rows.Length);
            Assert.Contains(rows, row => row.StartsWith("sla_6.svg | South Loop Cafe |   0.8 mi | HVAC Maintenance | Completed | WO WO-1004 |") && row.EndsWith("| 12/11/2026"));
            Assert.Contains(rows, row => row.StartsWith("sla_1.svg | Lakeview Market |   1.0 mi | Refrigeration Repair |") && row.EndsWith("| WO WO-1001 | EMERGENCY"));
            // Signing in also saves the survey of the order that has one as a JSON file in the
            // user's folder.
            Assert.True(File.Exists(Path.Combine(s.DataDir, AppSession.Email, "survey_WO-1002.json")));
        }

        [Fact]
        public void WithNoLocationTheListSaysPhoneLocationIsDisabled()
        {
            // With no location, the session is started and signed in step by step rather than
            // through s.SignIn.
            using var s = new AppSession(location: null);
            var phone = s.Start();
            phone.Answer("OK");
            phone.Tap("Log In");
            phone.Type("Email address", AppSession.Email);
            phone.Type("Password", AppSession.Password);
            phone.Tap("SignInButton");

            Assert.Contains("[dialog] Alert: Error / Phone location is disabled, please enable to retrieve Work Orders. [Close]", phone.Show());
            phone.Answer("Close");
            phone.Answer("Close");
        }

        /// <summary>
        /// Each case applies one filter and expects exactly the rows of the full list that contain
        /// rowText, in the same order. Search matches without regard to case ("south loop" finds
        /// "South Loop Cafe") and also matches the status, and the "On Site" button keeps the rows
        /// whose status reads "OnSite".
        /// </summary>
        [Theory]
        [InlineData("tap", "Open", "| Open |")]
        [InlineData("tap", "On Site", "| OnSite |")]
        [InlineData("tap", "Completed", "| Completed |")]
        [InlineData("type", "south loop", "South Loop Cafe |")]
        [InlineData("type", "wo-1003", "| WO WO-1003 |")]
        [InlineData("type", "completed", "| Completed |")]
        public void FilterButtonsAndSearchShowOnlyTheMatchingRows(string action, string argument, string rowText)
        {
            using var s = new AppSession();
            var phone = s.SignIn();
            var all = Rows(phone.Show());

            if (action == "tap")
                phone.Tap(argument);
            else
                phone.Type("Search", argument);

            // The expected rows come from the unfiltered list, so only the quoted text depends on
            // the server's data.
            Assert.Equal(all.Where(row => row.Contains(rowText)), Rows(phone.Show()));
            phone.Tap("All");
            phone.Type("Search", "");
            // Resetting both the filter and the search must bring back the full list in its first
            // order.
            Assert.Equal(all, Rows(phone.Show()));
        }

        [Fact]
        public void TheScannedBarcodeIsAppendedToTheSearchText()
        {
            using var s = new AppSession();
            string picture = Path.Combine(s.DataDir, "barcode.png");
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = { Width = 300, Height = 100 } }.Write("1004");
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
            {
                // Marshal.Copy moves the writer's raw BGRA bytes straight into the bitmap's pixel
                // memory before encoding it as PNG.
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                File.WriteAllBytes(picture, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            Environment.SetEnvironmentVariable("FIELDTECH_SCAN", picture);
            var phone = s.SignIn();
            // The scanned "1004" is appended to "WO-", which gives "WO-1004".
            phone.Type("Search", "WO-");

            phone.Tap("barcode_scan.png");
            // Environment variables are process-wide, so clearing this one keeps later tests from
            // scanning this picture.
            Environment.SetEnvironmentVariable("FIELDTECH_SCAN", null);

            string screen = phone.Show();
            Assert.Contains("[search] Search = WO-1004", screen);
            // Field 5 of each row is the "WO ..." column; only the scanned order's row remains.
            Assert.Equal(new[] { "WO WO-1004" }, Rows(screen).Select(row => row.Split(" | ")[5]));
        }

        [Fact]
        public void ARowOpensWoDetPageWithTheOrderAndItsCheckIn()
        {
            using var s = new AppSession();
            var phone = s.SignIn();

            phone.Tap("Union Hardware");

            string screen = phone.Show();
            Assert.Contains("== Page: WoDetPage \"On Site\" ==", screen);
            // Each label is matched together with its trailing newline, so it must be a whole
            // label line and not just a prefix.
            foreach (string label in new[] { "Checked In", "Pat Tech", "# of Techs: 1", "1050 W Madison St", "Chicago, IL 60607", "Door Repair", "WO-1003", "12/16/2026", "Rear door closer leaks and the door does not latch." })
                Assert.Contains("[label] " + label + Environment.NewLine, screen);

            phone.Tap("woDetClock.svg"); // the order has no geofence, so it is checked out from anywhere
            Assert.IsType<WoDetCheckInPage>(Top(phone));
            phone.Back();
            phone.Back();
            // MainPage has appeared twice, and its activity message still opens one popup.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send((MainPageViewModel)Top(phone).BindingContext, "ShowActivity"));
            phone.Settle();
            // Exactly one popup must be on the stack; the last Back closes it.
            Assert.Single(PopupNavigation.Instance.PopupStack);
            phone.Back();
        }

        [Fact]
        public void InADecimalCommaCultureTheListLoadsAndTheGpsRadiusStaysFifteen()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture applies to threads that have not set their own culture,
            // so the app formats and parses with "," as the decimal separator.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var s = new AppSession();
                var phone = s.SignIn();
                Assert.Equal(4, Rows(phone.Show()).Length);

                Orm.FieldTech.Table<SettingTable>().Delete(setting => setting.Key == "Radius"); // the radius falls back to 15
                phone.Tap("menu");
                phone.Tap("GPS");
                // The fallback radius shows as "15" with no decimal part.
                Assert.Contains("| GPS | Geofence Mile Radius: 15 |", phone.Show());
            }
            finally
            {
                // The default culture is process-wide, so it is restored in finally even when an
                // assert fails.
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("gps.svg", "[phone] open geo:41.8669,-87.6247?q=41.8669,-87.6247(South Loop Cafe)")]
        [InlineData("woDetPhone_white.svg", "[phone] open tel:18005550100")]
        public void WoDetPageOpensDirectionsAndCallsSupport(string icon, string opened)
        {
            using var s = new AppSession();
            var phone = s.SignIn();
            phone.Tap("South Loop Cafe");

            phone.Tap(icon);

            // Opened links are read from the session's log rather than from the screen.
            Assert.Contains(opened, s.Log.ToString());
        }
    }
}
