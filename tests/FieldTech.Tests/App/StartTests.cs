/*
 * Starts the Android launcher activity against an empty data folder and checks that, with no saved
 * login, the first page is the authentication choice with its Log In and Register buttons.
 */
using System;
using System.IO;
using FieldTech.Droid;
using Xamarin.Forms;
using Xunit;
using Phone = Xamarin.Forms.Platform.Android.Phone;

namespace FieldTech.Tests.App
{
    [Collection("Globals")]
    public class StartTests
    {
        [Fact]
        public void WithNoSavedLoginTheLauncherActivityShowsAuthSelectPage()
        {
            string data = Directory.CreateTempSubdirectory().FullName;
            // The same fresh folder is given both through the environment variable and through
            // Globals.DocumentDir.
            Environment.SetEnvironmentVariable("FIELDTECH_DATA", data);
            Globals.DocumentDir = data;

            var phone = Phone.Start(typeof(MainActivity).Assembly);

            Assert.IsType<AuthSelectPage>(((NavigationPage)phone.Page).CurrentPage);
            string screen = phone.Show();
            Assert.Contains("[button] Log In", screen);
            Assert.Contains("[button] Register", screen);
        }
    }
}
