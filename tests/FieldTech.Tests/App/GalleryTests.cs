using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FieldTech.Dal;
using SkiaSharp;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xunit;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    /// <summary>The photo gallery of WO-1003 (remote id 103), which the seed gives a before and an after image.</summary>
    [Collection("Globals")]
    public class GalleryTests
    {
        const int Order = 103;

        static string Picture(string path, int width = 64, int height = 48)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Red);
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        static void WaitFor(Func<bool> done)
        {
            for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(100))
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(40), "timed out");
        }

        static Phone OpenGallery(AppSession s, string number = "WO-1003")
        {
            var phone = s.SignIn();
            var row = s.Screen.Split('\n').First(line => line.StartsWith("[row") && line.Contains("WO " + number));
            phone.Row(int.Parse(row.Substring(5, row.IndexOf(']') - 5)));
            phone.Tap("woDetCamera.svg");
            Assert.IsType<GalPage>(((NavigationPage)((MasterDetailPage)phone.Page).Detail).CurrentPage);
            return phone;
        }

        static string[] Files(string directory) => Directory.GetFiles(directory).Select(Path.GetFileName).ToArray();

        [Fact]
        public void J15_TabsListTheOrdersServerImagesAsPlaceholdersUntilDownloaded_AndAnOrderWithNoneSaysSo()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);
            Assert.Contains("[row 0] unsynced.png | galPagePlaceHolder.png", s.Screen);
            Assert.DoesNotContain("No Images Available", s.Screen);
            phone.Tap("After");
            Assert.Contains("[row 0] unsynced.png | galPagePlaceHolder.png", s.Screen);

            phone.Back();
            phone.Back();
            var row = s.Screen.Split('\n').First(line => line.Contains("WO WO-1001"));
            phone.Row(int.Parse(row.Substring(5, row.IndexOf(']') - 5)));
            phone.Tap("woDetCamera.svg");
            Assert.Contains("[label] No Images Available", s.Screen);
            Assert.DoesNotContain("[row", s.Screen);
        }
    }
}
