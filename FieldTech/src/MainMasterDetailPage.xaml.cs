/*
 * Builds the side menu of the main master-detail shell and sends each tapped row to the handler
 * stored on that row. A row either replaces the detail page with a new instance of its target
 * type, toggles an in-place expanded view, or clears cached images after the user confirms. The
 * Offers row is removed unless the user's claims allow it. Each handler sets the list's selection
 * back to null, so tapping the same row again raises ItemSelected again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMasterDetailPage : MasterDetailPage
    {
        public MainMasterDetailPage()
        {
            InitializeComponent();

            // Selection goes through OnItemSelected, which calls the delegate the row carries, so
            // a new menu entry only needs a SettingsPageItem with its handler.
            MasterPage.ListView.ItemSelected += OnItemSelected;
            MasterPage.ListView.HasUnevenRows = true;

            List<SettingsPageItem> options = new List<SettingsPageItem>
            {
                new SettingsPageItem { Title = "Work Orders", TargetType = typeof(MainPage), OnItemSelected = NavigateOnItemSelected},
                new SettingsPageItem { Title = "Offers", TargetType = typeof(OfferTabbedPage), OnItemSelected = NavigateOnItemSelected},
                new SettingsPageItem { Title = "Account Information", TargetType = typeof(AcctInfoPage), OnItemSelected = NavigateOnItemSelected},
                new SettingsPageGpsItem { Title = "GPS", OnItemSelected = ToggleViewOnItemSelected},
                new SettingsPageSupportItem { Title = "Support", OnItemSelected = ToggleViewOnItemSelected},
                new SettingsPageItem {Title = "Clear Image Cache", OnItemSelected = ClearImageCacheSelected},
                new SettingsPageItem { Title = "Logout", TargetType = typeof(LogoutPage), OnItemSelected = NavigateOnItemSelected}
            };

            // A missing "canuseoffer" claim counts as false; a present one goes through
            // Convert.ToBoolean, so a value such as "True" keeps the Offers row.
            bool canUseOffers = Globals.UserClaims.ContainsKey("canuseoffer") ? Convert.ToBoolean(Globals.UserClaims["canuseoffer"]) : false;

            if (!canUseOffers)
            {
                // The row is found by its title text, so renaming the Offers entry above means
                // changing this string too.
                SettingsPageItem offerItem = options.Where(o => o.Title == "Offers").FirstOrDefault();
                if (offerItem != null)
                {
                    options.Remove(offerItem);
                }
            }

            MasterPage.ListView.ItemsSource = options;

            // Each time the drawer opens or closes, a hard black shadow shifted 8 units to the
            // left is added to whatever page is the detail at that moment.
            this.IsPresentedChanged += (sender, e) =>
            {
                Page page = (sender as MasterDetailPage).Detail;
                page.Effects.Add(new ShadowEffect
                {
                    Radius = 0f, // 0 means hard shadow
                    DistanceX = -8f, // positive value to push the shadow to the right
                    DistanceY = 0f, // positive value to push the shadow down
                    Color = Color.Black
                });
            };

        }

        void ToggleViewOnItemSelected(SettingsPageItem item)
        {

            // Flipping the flag and raising the change by hand lets the row's bound view show or
            // hide without navigating, and the drawer stays open.
            item.DetailViewOpen = !item.DetailViewOpen;
            item.OnPropertyChanged("DetailViewOpen");
            MasterPage.ListView.SelectedItem = null;
        }

        void NavigateOnItemSelected(SettingsPageItem item)
        {

            // Activator needs a public parameterless constructor on the target type, and a new
            // page is built on every selection, wrapped in its own NavigationPage.
            Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
            MasterPage.ListView.SelectedItem = null;
            IsPresented = false;
        }

        async void ClearImageCacheSelected(SettingsPageItem item)
        {
            // OK returns true and starts the clearing; Cancel only resets the selection and closes
            // the drawer.
            bool clearFilesDir = await this.DisplayAlert("Info", "Clear Image Cache", "OK", "Cancel");

            if (clearFilesDir)
            {
                if (Directory.Exists(Path.Combine(Globals.DocumentDir, "Images")))
                {
                    var filenames = Directory.EnumerateFiles(Path.Combine(Globals.DocumentDir, "Images"), "*", SearchOption.AllDirectories);
                    foreach (string filename in filenames)
                    {
                        App.Debug(filename);

                        string justFilename = Path.GetFileName(filename);

                        // Files whose names start with "before" or "after" are kept.
                        if (justFilename.StartsWith("before") || justFilename.StartsWith("after"))
                        {
                            continue;
                        }

                        // The parent folder name is read as the assignment id, e.g.
                        // Images/42/roof.jpg gives id 42 and file roof.jpg.
                        string justAssignmentId = Path.GetDirectoryName(filename).Split(Path.DirectorySeparatorChar).Last();
                        int assignmentId = int.Parse(justAssignmentId);


                        // Only images GalPage reports as downloaded are deleted, together with
                        // their thumbnail when one exists.
                        if (GalPage.IsImageDownloaded(assignmentId, justFilename))
                        {
                            if (GalPage.IsThumbnailCreated(assignmentId, justFilename))
                            {
                                string thumbPath = GalPage.ThumbnailImageFilename(assignmentId, justFilename);
                                File.Delete(thumbPath);
                            }

                            File.Delete(filename);
                        }
                    }
                }

                MasterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }
            else
            {
                MasterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }


        }

        /// <summary>
        /// Selections that are not a SettingsPageItem, including the null set by the handlers, are
        /// ignored, so clearing the selection does not fire a handler.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SettingsPageItem item)
                item.OnItemSelected(item);
        }
    }
}
