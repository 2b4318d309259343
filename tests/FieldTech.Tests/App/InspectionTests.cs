/*
 * Walks WO-1002's survey through each kind of question page. It also checks that a failing answer
 * keeps its page, and that backing out of the first question asks before leaving. OpenAsset signs
 * in and opens the order, its survey, the asset list and one asset. The tests then tap through the
 * pages and read back the survey JSON the app writes into a folder named for the account inside
 * the data directory.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    /// <summary>J24: the question pages of WO-1002's survey (assets in the list: 0 front extinguisher, 1 exit sign).</summary>
    [Collection("Globals")]
    public class InspectionTests
    {
        [Fact]
        public void EachQuestionPageWalksTheWorkflowToItsEndAndSavesTheAssetComplete()
        {
            using var s = new AppSession();
            // One 300x200 JPEG serves as the camera photo and, copied, as the only picture in the
            // gallery folder.
            string camera = Path.Combine(s.DataDir, "camera.jpg"), gallery = Directory.CreateDirectory(Path.Combine(s.DataDir, "gallery")).FullName;
            using (var bitmap = new SKBitmap(300, 200))
            using (var file = File.Create(camera))
            {
                bitmap.Erase(SKColors.Red);
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            }
            File.Copy(camera, Path.Combine(gallery, "tag.jpg"));
            Environment.SetEnvironmentVariable("FIELDTECH_CAMERA", camera);
            Environment.SetEnvironmentVariable("FIELDTECH_GALLERY", gallery);

            // Asset 0 takes the question kinds noted on the right in turn. Asset 1 then takes the
            // confirmation and image pages.
            var phone = OpenAsset(s, 0);
            phone.Tap("check_circle_outline.svg");      // detail
            phone.Tap("Good");                          // single select
            phone.Type("entry", "T-77");                // text
            phone.Tap("Done");
            phone.Type("entry", "150");                 // numeric
            phone.Tap("Done");
            phone.Type("date", "2025-12-10");           // date
            phone.Tap("Done");
            phone.Answer("Take Photo");                 // multi-image
            // One image comes from the camera and one from the gallery, which is why the photos
            // value later holds two entries.
            phone.Tap("Add Images");
            phone.Answer("From Photo Gallery");
            phone.Tap("Add Images");
            phone.Tap("Done");
            phone.Type("date", "2027-12-10");           // datetime
            phone.Type("time", "09:30");
            phone.Tap("Done");
            // Row 1 of the asset list is the exit sign.
            phone.Row(1);
            phone.Tap("check_circle_outline.svg");      // confirmation
            phone.Tap("Yes");
            phone.Tap("Done");
            phone.Answer("Take Photo");                 // image
            phone.Tap("Add Image");
            phone.Tap("Done");

            Assert.Contains("3/3 completed", phone.Show());
            var assets = JObject.Parse(File.ReadAllText(Path.Combine(s.DataDir, AppSession.Email, "survey_WO-1002.json")))["assets"];
            var extinguisher = assets.First(a => (string)a["name"] == "Extinguisher front entrance");
            Assert.All(assets, asset => Assert.Equal("complete", (string)asset["status"]));
            // The photos value is a list of images separated by ';'; two entries means both added
            // images were kept.
            Assert.Equal(2, ((string)extinguisher["properties"].First(p => (string)p["name"] == "photos")["value"]).Split(';').Length);
            // The datetime page stores the chosen date and time in DateTime's default text form.
            // StartsWith lets anything follow it.
            Assert.StartsWith(new DateTime(2027, 12, 10, 9, 30, 0).ToString(), (string)extinguisher["properties"].First(p => (string)p["name"] == "nextInspection")["value"]);
        }

        [Fact]
        public void AFailingAnswerShowsItsValidationMessageAndStays()
        {
            using var s = new AppSession();
            var phone = OpenAsset(s, 0);
            phone.Tap("check_circle_outline.svg");
            // Choosing Damaged makes the notes page follow, and Done with no notes fails its
            // "Damage notes" check.
            phone.Tap("Damaged");
            phone.Tap("Done");

            Assert.Contains("[dialog] Alert: Alert / Damage notes -  must not be empty [OK]", phone.Show());
            phone.Answer("OK");
            // The notes page is still the root page after the alert, so the answer was not taken.
            Assert.IsType<SurveyQuestionMultilinePage>(phone.Page);
        }

        [Fact]
        public void BackAtTheFirstQuestionAsksBeforeLeaving()
        {
            using var s = new AppSession();
            var phone = OpenAsset(s, 0);
            phone.Tap("arrow_back_white.png");
            Assert.Contains("Are you sure you want to go back?", phone.Show());
            phone.Answer("No");
            Assert.IsType<SurveyQuestionDetailPage>(phone.Page);

            phone.Tap("arrow_back_white.png");
            phone.Answer("Yes");
            Assert.Contains("SurveyAssetListPage", phone.Show());
        }

        /// <summary>Signs in, opens WO-1002's survey, its asset list and the asset in the given row.</summary>
        static Phone OpenAsset(AppSession s, int row)
        {
            var phone = s.SignIn();
            // The first line naming WO-1002 is its list row, and its index is parsed as in the
            // other files.
            string line = phone.Show().Split('\n').First(text => text.Contains("WO-1002"));
            phone.Row(int.Parse(line.Substring(5, line.IndexOf(']') - 5)));
            phone.Tap("DocumentOrSurveyImage");
            phone.Tap("AssetListButton");
            phone.Row(row);
            return phone;
        }
    }
}
