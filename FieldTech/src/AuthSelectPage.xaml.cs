/*
 * Builds the page where the user chooses to sign in or register. The constructor sets an
 * AuthSelectViewModel as BindingContext, which supplies the two button commands and a clear-cache
 * command. That command offers to delete login files, the Images folder or sqlite files under
 * Globals.DocumentDir. Permission prompts are driven by MessagingCenter: while the page is visible
 * it answers a location request sent by AuthSelectPageRenderer and a camera request it sends to
 * itself. Location is asked for first; camera and storage follow once location is settled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FieldTech.Bll;
using FieldTech.Droid;
using FieldTech.ViewModel;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthSelectPage : ContentPage
    {
	    public AuthSelectPage ()
	    {
            InitializeComponent();

            // These bindings resolve against the view model assigned further down, so the command
            // names must match its property names.
            SignInButton.SetBinding(Button.CommandProperty, "ButtonSignInCommand");
            RegisterButton.SetBinding(Button.CommandProperty, "ButtonRegisterCommand");

            Title = "EvraLia Mobile";

            var vm = new AuthSelectViewModel
            {
                ToolbarClearCache = new Command(async sender =>
                {
                    // Only categories that actually exist on disk are offered, so the action sheet
                    // never lists something with nothing to delete.
                    var clearCacheItems = new List<string>();

                    if (File.Exists(Path.Combine(Globals.DocumentDir, "loginCookie.txt")) || File.Exists(Path.Combine(Globals.DocumentDir, "loginEmail.txt")))
                    {
                        clearCacheItems.Add("Login");
                    }
                    if (Directory.Exists(Path.Combine(Globals.DocumentDir, "Images")))
                    {
                        clearCacheItems.Add("Images");
                    }
                    // The test is a substring match on each top-level file's full path, so a file
                    // such as "data.sqlite-shm" counts too, but subfolders are not searched.
                    if (Directory.EnumerateFiles(Globals.DocumentDir).Where(v => v.Contains("sqlite")).Count() > 0)
                    {
                        clearCacheItems.Add("Database");
                    }

                    // With nothing to clear, an alert is shown instead of an action sheet that
                    // would hold only Cancel.
                    if (clearCacheItems.Count() == 0)
                    {
                        await DisplayAlert("Info", "No cache items found", "OK");
                        return;
                    }

                    // Picking Cancel or dismissing the sheet yields a value that matches no case,
                    // so nothing is deleted.
                    var response = await DisplayActionSheet("Clear Cache", "Cancel", null, clearCacheItems.ToArray());
                    switch (response)
                    {
                        case "Login":
                            // File.Delete does nothing for a missing file, so all three login
                            // files can be deleted even when only one was found.
                            File.Delete(Path.Combine(Globals.DocumentDir, "loginCookie.txt"));
                            File.Delete(Path.Combine(Globals.DocumentDir, "loginEmail.txt"));
                            File.Delete(Path.Combine(Globals.DocumentDir, CfServicesHub.ClaimFileName));
                            break;
                        case "Images":
                            // The recursive flag is needed because a non-empty folder would
                            // otherwise make Directory.Delete throw.
                            Directory.Delete(Path.Combine(Globals.DocumentDir, "Images"), true);
                            break;
                        case "Database":
                            var sqliteFiles = Directory.EnumerateFiles(Globals.DocumentDir).Where(v => v.Contains("sqlite"));
                            foreach (var file in sqliteFiles)
                            {
                                File.Delete(file);
                            }
                            break;
                    }
                }),
                ButtonSignInCommand = new Command(async sender =>
                {
                    await Navigation.PushAsync(new AuthSignInPage());
                }),
                ButtonRegisterCommand = new Command(async sender =>
                {
                    await Navigation.PushAsync(new RegisterPage());
                })
            };
            BindingContext = vm;
        }

        public async Task RequestCameraPermissions()
        {
            // Initialize must finish before the availability checks below are read.
            await CrossMedia.Current.Initialize();
            // Camera and storage have separate try blocks, so a failure on the camera step still
            // lets the storage request run.
            try
            {
                // On a device without a usable camera the camera prompt is skipped, but storage is
                // still requested.
                if (CrossMedia.Current.IsCameraAvailable &&
                    CrossMedia.Current.IsTakePhotoSupported)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                    if (status != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                        if (results.ContainsKey(Permission.Camera))
                        {
                            status = results[Permission.Camera];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Permissions", ex.Message, "OK");
            }
            try
            {
                const Permission whichPermission = Permission.Storage;
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(whichPermission);
                if (storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { whichPermission });
                    //best practice to always check that the key exists
                    if (results.ContainsKey(whichPermission))
                    {
                        storageStatus = results[whichPermission];
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Permissions", ex.Message, "OK");
            }
        }

        public async Task RequestLocationPermissions()
        {
            try
            {
                // If location is already granted, no prompt is shown and the camera step is
                // started through a message instead.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    // The rationale alert appears only when the platform reports that an
                    // explanation should be given before asking again.
                    var showRequest = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location);
                    if (showRequest)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Need location", "For WorkOrder Distances", "OK");
                        });
                    }


                    // The request runs on the UI thread and the camera request is chained after
                    // it, so the user sees the location prompt before the camera prompt.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Location });
                        //Best practice to always check that the key exists
                        if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Location))
                        {
                            status = results[Plugin.Permissions.Abstractions.Permission.Location];
                        }
                        await RequestCameraPermissions();
                    });
                }
                else
                {
                    // With this page as sender, the message reaches the subscription added in
                    // OnAppearing, which calls RequestCameraPermissions; it is delivered only
                    // while that subscription exists.
                    MessagingCenter.Send(this, "RequestCameraPermissions");
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Request Location", e.Message, "OK");
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps handlers from piling up
            // across repeated appearances and stops messages reaching a hidden page.
            MessagingCenter.Subscribe<AuthSelectPageRenderer>(this, "RequestLocationPermissions", async (sender) =>
            {
                await RequestLocationPermissions();
            });
            MessagingCenter.Subscribe<AuthSelectPage>(this, "RequestCameraPermissions", async (sender) =>
            {
                await RequestCameraPermissions();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Each Unsubscribe must use the same sender type and message name as its Subscribe
            // call, or the handler stays registered.
            MessagingCenter.Unsubscribe<AuthSelectPageRenderer>(this, "RequestLocationPermissions");
            MessagingCenter.Unsubscribe<AuthSelectPage>(this, "RequestCameraPermissions");
        }
    }
}
