/*
 * Drives the app's survey screens on a simulated phone. Each test opens its own AppSession, signs
 * in, finds the order through the work-order list's search, and opens the survey from the order's
 * details. The helpers wait on screen text or on the newest SyncLogTable row for a sync action,
 * because sends go through a sync queue shared by the whole run. Pictures for the scanner and the
 * camera are Code 128 barcodes written as PNG files into the session's data folder and named
 * through environment variables. The tests check rendered text, saved files, queued uploads and
 * the survey the server holds after a submit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FieldTech.Bll;
using FieldTech.Dal;
using FieldTech.Tables;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    /// <summary>The survey of WO-1002, the order the server stand-in holds a survey for.</summary>
    [Collection("Globals")]
    public class SurveyTests
    {
        /// <summary>
        /// This is the order whose details lead to a survey; the Document test also opens another
        /// order to get the no-document alert.
        /// </summary>
        const string SurveyOrder = "WO-1002";

        /// <summary>Signs in and waits for the work-order list (the sign-in's reply may come late on a busy machine).</summary>
        static Phone SignIn(AppSession s)
        {
            var phone = s.SignIn();
            // The search field shows that the list is on screen; the Assert fails the test if it
            // does not appear within WaitFor's limit.
            Assert.True(WaitFor(() => phone.Show().Contains("[search] Search")));
            return phone;
        }

        /// <summary>Opens the order's details through the work-order list's search.</summary>
        static void OpenWorkOrder(Phone phone, string number)
        {
            // Typing the number filters the list before row 0 is tapped, so callers rely on the
            // number matching its order as the first row.
            phone.Type("Search", number);
            phone.Row(0);
        }

        /// <summary>Signs in and opens WO-1002's survey from its details.</summary>
        static Phone OpenSurvey(AppSession s)
        {
            var phone = SignIn(s);
            OpenWorkOrder(phone, SurveyOrder);
            phone.Tap("DocumentOrSurveyImage");
            // The survey's "ImageId=3" resource is downloaded before the test goes on, so that no send of the sync
            // queue (one for the whole run) is left in flight when the session's folder and database go.
            Assert.True(WaitFor(() => Queued("SURVEYIMAGE_DOWNLOAD")?.HttpStatusCode == 200));
            return phone;
        }

        /// <summary>The page on top of the detail's navigation.</summary>
        static Page Top(Phone phone) => ((NavigationPage)((MasterDetailPage)phone.Page).Detail).CurrentPage;

        /// <summary>Waits up to 40 s: the sync queue shared by every test backs off 15 s after a failed send.</summary>
        static bool WaitFor(Func<bool> condition)
        {
            // The condition is checked before each 100 ms sleep, so a condition that is already
            // true returns at once; after 40000 ms have elapsed the helper returns false.
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 40000; Thread.Sleep(100))
                if (condition())
                    return true;
            return false;
        }

        /// <summary>A picture of a Code 128 barcode holding the text, for the scanner or the camera.</summary>
        static string BarcodePicture(AppSession s, string text)
        {
            // The writer returns 300×100 pixels as BGRA bytes, which is the layout the Bgra8888
            // info below describes.
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = { Width = 300, Height = 100 } }.Write(text);
            // The file is named after the text, so "EX-301" becomes EX-301.png in the session's
            // folder; writing the same text twice overwrites the file.
            string path = Path.Combine(s.DataDir, text + ".png");
            using (var image = SKImage.FromPixelCopy(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888), pixels.Pixels))
                File.WriteAllBytes(path, image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return path;
        }

        /// <summary>
        /// ToList loads the whole table, and LastOrDefault then takes the last row for that action
        /// in table order, or null when there is none.
        /// </summary>
        static SyncLogTable Queued(string syncAction) =>
            Orm.FieldTech.Table<SyncLogTable>().ToList().LastOrDefault(row => row.SyncAction == syncAction);

        [Fact]
        public void Document_OpensTheOrdersDocumentAtItsAbsoluteAddress_OrSaysThereIsNone()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            phone.Tap("Documentation");
            Assert.IsType<DocVwPage>(Top(phone));
            // The link is read from the phone's "[phone] open" line, which shows an absolute
            // address built from the order number.
            Assert.Contains("[phone] open https://www.service-portal.example/cfserviceshub/v1.0/api/document/WO-1002.html", phone.Show());

            // Three Backs pop the document page, the survey and the details, returning to the list
            // whose search OpenWorkOrder uses.
            phone.Back();
            phone.Back();
            phone.Back();
            OpenWorkOrder(phone, "WO-1001");
            phone.Tap("DocumentOrSurveyImage");
            // This order has no document, so the same tap raises an info alert instead of opening
            // a page; answering OK leaves no dialog open.
            Assert.Contains("[dialog] Alert: Info / No document found", phone.Show());
            phone.Answer("OK");
        }

        [Fact]
        public void OpenSurvey_ShowsAssetListAndSignatureStates_AndDownloadsTheSurveysImages()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);

            // Open assets remain and the required signature is missing.
            Assert.Contains("[image] error_outline_background.svg (AssetListIcon)", phone.Show());
            Assert.Contains("[image] error_outline_background.svg (SignatureImage)", phone.Show());
            // The resource "ImageId=3" is fetched under its resource id.
            Assert.True(File.Exists(Path.Combine(s.DataDir, AppSession.Email, "c1000000-0000-4000-8000-000000000001")));
        }

        [Fact]
        public void SpecialInstructions_AreShown_AndDonePops()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            phone.Tap("Special Instructions");
            Assert.Contains("Check in with the pharmacist on duty", phone.Show());
            phone.Tap("Done");
            // Done pops back to the survey's main page.
            Assert.IsType<SurveyMainPage>(Top(phone));
        }

        [Fact]
        public void AssetList_CountsFiltersSearchesRefreshesAndTakesABarcode()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            phone.Tap("Asset List");
            // Only the "done/total completed" shape is checked, not the numbers.
            Assert.Matches(@"\[label\] \d+/\d+ completed", phone.Show());

            // The filters split the assets: the Front entrance asset is to do, the Stock room
            // asset is completed, and no asset is removed, so that view has no rows.
            phone.Tap("To Do");
            Assert.Contains("Front entrance", phone.Show());
            Assert.DoesNotContain("Stock room", phone.Show());
            phone.Tap("Completed");
            Assert.Contains("[row 0] Serial number: FX-20932 | Stock room | check_circle_outline.svg", phone.Show());
            Assert.DoesNotContain("Front entrance", phone.Show());
            phone.Tap("Removed");
            Assert.DoesNotContain("[row", phone.Show());

            phone.Tap("All");
            phone.Type("Search", "front");
            // This runs the list's refresh command on the UI thread, as a pull-to-refresh would;
            // the asserts after Settle check that the "front" search still limits the refreshed
            // list to one row.
            Device.BeginInvokeOnMainThread(() => Top(phone).FindByName<ListView>("ListView").RefreshCommand.Execute(null));
            phone.Settle();
            Assert.Contains("[row 0] Serial number: FX-20931 | Front entrance", phone.Show());
            Assert.DoesNotContain("[row 1]", phone.Show());

            phone.Type("Search", "");
            // The scan is read from the picture file named by FIELDTECH_SCAN, here a barcode of
            // "EX-301".
            Environment.SetEnvironmentVariable("FIELDTECH_SCAN", BarcodePicture(s, "EX-301"));
            phone.Tap("barcode_scan.png");
            // The scan result comes in asynchronously, so the test waits for the search text;
            // because the search was emptied first, the scanned text becomes the whole search.
            Assert.True(WaitFor(() => phone.Show().Contains("[search] Search = EX-301")));
            Assert.Contains("[row 0] Serial number: EX-301 | Rear door", phone.Show());
            Assert.DoesNotContain("[row 1]", phone.Show());
        }

        [Fact]
        public void NewAsset_OffersTheAssetBanksTypes_AndOpensTheFirstQuestion()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            phone.Tap("Asset List");
            phone.Tap("+");
            // The action sheet offers the asset bank's two types plus Cancel.
            Assert.Contains("[dialog] Sheet: New Asset Action [Fire extinguisher] [Exit sign] [Cancel]", phone.Show());
            phone.Answer("Exit sign");
            // The chosen type's first question opens as a modal text page.
            Assert.StartsWith("== Modal: SurveyQuestionTextPage", phone.Show());
            Assert.Contains("[label] Where is the sign mounted?", phone.Show());
        }

        [Fact]
        public void Sign_AsksForTheName_SavesAndQueuesTheSignature_ClearThenDoneRemovesIt()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            phone.Tap("Signature");
            // The stroke through (60,10) is drawn only to be cleared; the horizontal line at y=80
            // drawn after Clear is what gets saved.
            phone.Draw(new Point(10, 40), new Point(60, 10), new Point(120, 50));
            phone.Tap("Clear");
            phone.Draw(new Point(10, 80), new Point(120, 80));
            // The first Done's name prompt is answered with OK and no name, which brings up the
            // required-name alert; the second Done is given a name and saves.
            phone.Tap("Done");
            phone.Answer("OK");
            Assert.Contains("Signature is required, you must enter something into the NAME prompt", phone.Show());
            phone.Answer("OK");
            phone.Tap("Done");
            phone.Answer("Pat Tech");

            string signature = Path.Combine(s.DataDir, AppSession.Email, "signature_WO-1002.png");
            Assert.IsType<SurveyMainPage>(Top(phone));
            using (var saved = SKBitmap.Decode(signature))
            {
                Assert.True(saved.Width >= 120);
                // Pixel (5,5) is background. (60,10) lay on the cleared stroke, so it must match
                // the background, while (60,80) lies on the kept line and must differ.
                Assert.Equal(saved.GetPixel(5, 5), saved.GetPixel(60, 10)); // the stroke drawn before Clear is gone
                Assert.NotEqual(saved.GetPixel(5, 5), saved.GetPixel(60, 80));
            }
            // The signer's name travels in the upload's additionalData, and the queue row can be
            // read right after Done, before its send is confirmed.
            Assert.Contains("\"additionalData\":\"Pat Tech\"", Queued("SIGNATURE_UPLOAD").SyncData);
            Assert.True(WaitFor(() => Queued("SIGNATURE_UPLOAD").HttpStatusCode == 200));

            // Clear and then Done on an existing signature deletes the saved file.
            phone.Tap("Signature");
            phone.Tap("Clear");
            phone.Tap("Done");
            Assert.False(File.Exists(signature));
        }

        [Fact]
        public void Submit_SendsTheNewImagesAndTheSurvey_WhichTheServerThenHolds()
        {
            using var s = new AppSession();
            var phone = OpenSurvey(s);
            // The ticks make the location unique, so finding it in the server's survey shows that
            // this run's submission arrived.
            string location = "Hall " + DateTime.Now.Ticks;
            // FIELDTECH_CAMERA names the picture that Take Photo returns; a barcode picture is
            // reused as that photo.
            Environment.SetEnvironmentVariable("FIELDTECH_CAMERA", BarcodePicture(s, "EX-302"));
            phone.Tap("Asset List");
            phone.Tap("+");
            phone.Answer("Exit sign");
            // The new exit-sign asset's text entry receives the location as its answer.
            phone.Type("entry", location);
            phone.Tap("Done");
            phone.Tap("Add Image");
            phone.Answer("Take Photo");
            phone.Tap("Done");
            phone.Tap("Submit");

            // The new photo is queued as a survey image upload with additionalData "signPhoto".
            Assert.Contains("\"additionalData\":\"signPhoto\"", Queued("SURVEYIMAGE_UPLOAD").SyncData);
            Assert.True(WaitFor(() => Queued("SURVEY_UPLOAD")?.HttpStatusCode == 200));
            // After the survey upload succeeds, the survey is read back from the server through
            // CfServicesHub; .Result blocks until the task completes.
            string held = new CfServicesHub().GetSurvey(SurveyOrder).Result;
            Assert.Contains(location, held);
            Assert.Contains("\"submittedOn\"", held);
            Assert.Equal(200, Queued("SURVEYIMAGE_UPLOAD").HttpStatusCode);
        }
    }
}
