using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FieldTech.Droid
{
    /// <summary>
    /// The app's start on Android: it loads the shared App, and it is the photo library that
    /// GalPage opens through IMediaService.
    /// </summary>
    [Activity(Label = "FieldTech", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity, IMediaService
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            DependencyService.RegisterSingleton<IMediaService>(this);
            LoadApplication(new App());
        }

        /// <summary>
        /// Opens the photo library and sends the chosen picture's path as "ImagesSelected"; a
        /// cancelled pick sends nothing.
        /// </summary>
        public async Task OpenGallery()
        {
            MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
            if (file == null)
                return;

            MessagingCenter.Send<MainActivity, List<string>>(this, "ImagesSelected", new List<string> { file.Path });
        }
    }
}
