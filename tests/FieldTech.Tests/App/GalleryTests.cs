/*
 * Exercises GalPage and GalImagePage for one work order. It covers server images listed as
 * placeholders, photos added from the camera and the gallery, downloads started by Sync, the
 * full-screen viewer, and clearing the image cache. Camera and gallery input come from JPEG files
 * the tests write and name in FIELDTECH_CAMERA and FIELDTECH_GALLERY. Results are read from the
 * per-order directories that GalPage's static helpers return, and from the rendered screen.
 * Background uploads and downloads are awaited with WaitFor, which fails the test after 40
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FieldTech.Dal;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    /// <summary>
    /// The photo gallery of WO-1003 (remote id 103), which the seed gives a before and an after image. Each test goes
    /// back out of the gallery, so that its page stops listening for the queue's refreshes.
    /// </summary>
    [Collection("Globals")]
    public class GalleryTests
    {
        /// <summary>
        /// The remote id of WO-1003; GalPage's directory and filename helpers take this id, not the
        /// order number.
        /// </summary>
        const int Order = 103;

        /// <summary>An EXIF segment (big-endian) whose one tag, Orientation, says the camera was turned 90 degrees.</summary>
        static readonly byte[] Rotate90 = { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x4D, 0x4D, 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0 };

        /// <summary>A 64x48 JPEG, with the EXIF segment after its start marker if given.</summary>
        static string Picture(string path, byte[] exif = null)
        {
            // The image is wider than it is tall, so a 90-degree turn shows up in Size as "48x64"
            // instead of "64x48".
            using var bitmap = new SKBitmap(64, 48);
            bitmap.Erase(SKColors.Red);
            var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            // The first two bytes are the JPEG start marker. Putting the segment right after them
            // makes it the first segment in the file; with no segment, the bytes are written
            // unchanged.
            File.WriteAllBytes(path, data.Take(2).Concat(exif ?? new byte[0]).Concat(data.Skip(2)).ToArray());
            return path;
        }

        static string Size(string path)
        {
            using var bitmap = SKBitmap.Decode(path);
            return $"{bitmap.Width}x{bitmap.Height}";
        }

        static void WaitFor(Func<bool> done)
        {
            // The assert runs on every pass of the loop, so a timeout fails the test with "timed
            // out" instead of returning.
            for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(100))
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(40), "timed out");
        }

        static void OpenOrder(AppSession s, string number)
        {
            // The order list can fill after sign-in, so this waits for the row before parsing its
            // index the same way as in the other files.
            WaitFor(() => s.Screen.Contains("WO " + number));
            var row = s.Screen.Split('\n').First(line => line.StartsWith("[row") && line.Contains("WO " + number));
            s.Phone.Row(int.Parse(row.Substring(5, row.IndexOf(']') - 5)));
            // The camera icon on the order's detail page is what opens GalPage.
            s.Phone.Tap("woDetCamera.svg");
        }

        static Phone OpenGallery(AppSession s, string number = "WO-1003")
        {
            var phone = s.SignIn();
            OpenOrder(s, number);
            Assert.IsType<GalPage>(Top(phone));
            return phone;
        }

        /// <summary>
        /// Pages opened after sign-in sit in the navigation stack inside the menu's Detail.
        /// </summary>
        static Page Top(Phone phone) => ((NavigationPage)((MasterDetailPage)phone.Page).Detail).CurrentPage;

        static string[] Files(string directory) => Directory.GetFiles(directory).Select(Path.GetFileName).ToArray();

        [Fact]
        public void J15_TabsListTheOrdersServerImagesAsPlaceholdersUntilDownloaded_AndAnOrderWithNoneSaysSo()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);
            // The seeded image on each tab shows the unsynced marker and the placeholder thumbnail
            // until it has been downloaded.
            Assert.Contains("[row 0] unsynced.png | galPagePlaceHolder.png", s.Screen);
            Assert.DoesNotContain("No Images Available", s.Screen);
            phone.Tap("After");
            Assert.Contains("[row 0] unsynced.png | galPagePlaceHolder.png", s.Screen);

            // The two Backs leave the gallery and then the order's detail page, returning to the
            // list so OpenOrder can find WO-1001.
            phone.Back();
            phone.Back();
            OpenOrder(s, "WO-1001");
            Assert.Contains("[label] No Images Available", s.Screen);
            Assert.DoesNotContain("[row", s.Screen);
            phone.Back();
        }

        [Fact]
        public void J16_APhotoFromTheCameraAndOneFromTheGalleryTurnedUprightAreSavedUnderNewThenSentAndMovedToDownloaded()
        {
            using var s = new AppSession();
            var gallery = Directory.CreateDirectory(Path.Combine(s.DataDir, "library")).FullName;
            // Picture returns its path, so the camera variable names a single file while the
            // gallery variable names the folder that holds a.jpg.
            Environment.SetEnvironmentVariable("FIELDTECH_CAMERA", Picture(Path.Combine(s.DataDir, "camera.jpg")));
            Environment.SetEnvironmentVariable("FIELDTECH_GALLERY", Path.GetDirectoryName(Picture(Path.Combine(gallery, "a.jpg"), Rotate90)));
            var phone = OpenGallery(s);

            phone.Tap("galAdd.png");
            phone.Answer("Take Photo");
            phone.Tap("galAdd.png");
            phone.Answer("From Photo Gallery");
            // Both photos are held together, and the app asks once before adding them.
            Assert.Contains("Do you want to add these photos?", s.Screen);
            phone.Answer("Yes");

            // Added photos wait in the new-images directory and move to the downloaded one once
            // sent. Waiting for 0 and 2 means both photos have been sent.
            WaitFor(() => Files(GalPage.ImagesNewDirectory(Order)).Length == 0 && Files(GalPage.ImagesDownloadedDirectory(Order)).Length == 2);
            var sent = Files(GalPage.ImagesDownloadedDirectory(Order));
            var listed = JsonConvert.DeserializeObject<List<string>>(new WorkOrderDataStore().SelectByRemoteId(Order).BeforeImageUrl);
            // BeforeImageUrl holds a JSON list of paths. Every file name that was sent must appear
            // in that list.
            Assert.Subset(listed.Select(Path.GetFileName).ToHashSet(), sent.ToHashSet());
            // The gallery's picture is turned upright as its EXIF says; the camera's keeps its pixels.
            Assert.Equal(new[] { "48x64", "64x48" }, sent.Select(name => Size(GalPage.DownloadedImageFilename(Order, name))).OrderBy(size => size));
            // A tile switches to synced.png with its thumbnail only after its photo has been sent.
            WaitFor(() => sent.All(name => s.Screen.Contains($"synced.png | {GalPage.ThumbnailImageFilename(Order, name)}")));
            phone.Back();
        }

        [Fact]
        public void J17_SyncDownloadsTheOrdersServerImagesAndTheGalleryShowsTheirThumbnails()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);

            phone.Tap("Sync");

            // Sync fetches both server images, 1.png and 2.png, into the downloaded directory.
            WaitFor(() => File.Exists(GalPage.DownloadedImageFilename(Order, "1.png")) && File.Exists(GalPage.DownloadedImageFilename(Order, "2.png")));
            WaitFor(() => s.Screen.Contains($"[row 0] synced.png | {GalPage.ThumbnailImageFilename(Order, "1.png")}"));
            phone.Back();
        }

        [Fact]
        public void J17_OfflineSyncAsksFirst_AndCancelQueuesNothing()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);
            // Going offline after the gallery is open means only the Sync tap sees the lost
            // connection.
            Environment.SetEnvironmentVariable("FIELDTECH_OFFLINE", "1");

            phone.Tap("Sync");
            Assert.Contains("You are not connected to wifi, do you want to download content?", s.Screen);
            phone.Answer("Cancel");

            // Cancel leaves the download queue directory empty, so nothing is fetched later.
            Assert.Empty(Files(GalPage.ImagesDlQueueDirectory(Order)));
            phone.Back();
        }

        [Fact]
        public void J18_ADownloadedTileOpensFullScreenWithPrevRotateNext_APlaceholderTileDoesNot()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);
            // Written straight into the new-images directory, this file is never sent; the viewer
            // reaches it with Next > from 2.png.
            var unsent = Picture(GalPage.NewImageFilename(Order, "after.unsent.jpg"));
            phone.Tap("After");
            // Tapping a tile that is still a placeholder stays on GalPage.
            phone.Row(0);
            Assert.IsType<GalPage>(Top(phone));

            phone.Tap("Sync");
            WaitFor(() => s.Screen.Contains($"[row 0] synced.png | {GalPage.ThumbnailImageFilename(Order, "2.png")}"));
            phone.Row(0);

            Assert.IsType<GalImagePage>(Top(phone));
            Assert.Contains("[image] " + GalPage.DownloadedImageFilename(Order, "2.png"), s.Screen);
            // Rotating before Next checks that the viewer can still move between images after a
            // turn.
            phone.Tap("Rotate");
            phone.Tap("Next >");
            Assert.Contains("[image] " + unsent, s.Screen);
            phone.Tap("< Prev");
            Assert.Contains("[image] " + GalPage.DownloadedImageFilename(Order, "2.png"), s.Screen);
            phone.Back();
            phone.Back();
        }

        [Fact]
        public void J33_ClearImageCacheDeletesDownloadedImagesAndThumbnailsButKeepsLocalUnsentOnes()
        {
            using var s = new AppSession();
            var phone = OpenGallery(s);
            phone.Tap("Sync");
            // Waiting for the download queue to empty as well means the cache clear runs only
            // after every download has finished.
            WaitFor(() => Files(GalPage.ImagesDlQueueDirectory(Order)).Length == 0 && s.Screen.Contains($"[row 0] synced.png | {GalPage.ThumbnailImageFilename(Order, "1.png")}"));
            // A local photo that is not yet sent; clearing the cache must keep it.
            var unsent = Picture(GalPage.NewImageFilename(Order, "before.unsent.jpg"));

            phone.Tap("menu");
            phone.Tap("Clear Image Cache");
            phone.Answer("OK");

            Assert.Empty(Files(GalPage.ImagesDownloadedDirectory(Order)));
            // Only 1.png's thumbnail is checked, because the directory may still hold other
            // entries.
            Assert.DoesNotContain("1.png", Files(GalPage.ImagesThumbnailDirectory(Order)));
            Assert.True(File.Exists(unsent));
            phone.Back();
        }
    }
}
