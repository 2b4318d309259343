// Stand-in for Xamarin.Forms.Forms of the Android platform: Init readies the platform for the app.
using System;
using System.IO;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly string UserHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        public static void Init(Activity activity, Bundle bundle)
        {
            UseAppDataFolder();
            // A started activity is a new process: the messaging subscriptions of an app started before it are gone.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // The renderers that the loaded assemblies export, and their [Dependency] types.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        /// <summary>
        /// The app's private folder is FIELDTECH_DATA (default ~/.fieldtech): the Personal and LocalApplicationData
        /// folders resolve into it, as they resolve into the app's files folder on the phone.
        /// </summary>
        static void UseAppDataFolder()
        {
            string folder = Environment.GetEnvironmentVariable("FIELDTECH_DATA") ?? Path.Combine(UserHome, ".fieldtech");
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("FIELDTECH_DATA", folder);
            Environment.SetEnvironmentVariable("HOME", folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
        }
    }
}
