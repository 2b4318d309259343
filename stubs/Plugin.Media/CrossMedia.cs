// Stand-in for Xam.Plugin.Media's CrossMedia: the camera takes the picture in FIELDTECH_CAMERA and the photo library
// offers the pictures in the folder FIELDTECH_GALLERY (read at each call); what either gives is copied into the app's
// data folder, as the phone hands the app its own copy.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => File.Exists(Environment.GetEnvironmentVariable("FIELDTECH_CAMERA") ?? "");

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        /// <summary>The camera's picture, or null when the phone has no camera.</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var picture = Environment.GetEnvironmentVariable("FIELDTECH_CAMERA");
            return Task.FromResult(File.Exists(picture ?? "") ? CopyForApp(picture) : null);
        }

        /// <summary>The user picks the library's first picture (by name); null, as when the user cancels, if there is none.</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var folder = Environment.GetEnvironmentVariable("FIELDTECH_GALLERY");
            var picture = Directory.Exists(folder ?? "")
                ? Directory.EnumerateFiles(folder).Where(f => PictureExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                : null;
            return Task.FromResult(picture == null ? null : CopyForApp(picture));
        }

        static MediaFile CopyForApp(string picture)
        {
            var directory = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Pictures");
            Directory.CreateDirectory(directory);
            var copy = Path.Combine(directory, "IMG_" + DateTime.Now.Ticks + Path.GetExtension(picture));
            File.Copy(picture, copy);
            return new MediaFile(copy);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}
