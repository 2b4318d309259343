/*
 * Shows a work order's images one at a time in a rotator, each inside an image editor. The
 * constructor skips the placeholder entry, maps each remaining image's file name through GalPage's
 * downloaded-or-new filename helpers, and fills an observable collection. It also marks which
 * entry matches filePath as the starting selection. Swiping is turned off, so moving between
 * images goes only through the toolbar buttons that the item template adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using FieldTech.Tables;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalImagePage : ContentPage
    {
        public GalImagePage(WorkOrderTable wo, List<ImageSource> images, string filePath)
        {
            InitializeComponent();

            var collectionOfItems = new ObservableCollection<CarouselModel>();

            foreach (var image in images)
            {                
                // A source that is not a FileImageSource yields a null path here.
                var imagePath = (image as FileImageSource)?.File;
                if (imagePath == "galPagePlaceHolder.png") 
                    continue;

                // Count is read before the Add below, so it equals the index this image will get.
                // For example, with [placeholder, a, b] and filePath b, the index is 1.
                if (imagePath == filePath) 
                    sfRotator.SelectedIndex = collectionOfItems.Count;

                var filename = Path.GetFileName(imagePath);
                var imageFile = string.Empty;
                // The wo.WorkOrderRemoteId and file name pair picks between the downloaded
                // filename and the new filename.
                if(GalPage.IsImageDownloaded(wo.WorkOrderRemoteId, filename))
                    imageFile = GalPage.DownloadedImageFilename(wo.WorkOrderRemoteId, filename);
                else
                    imageFile = GalPage.NewImageFilename(wo.WorkOrderRemoteId, filename);

                // The string is turned into an ImageSource by implicit conversion.
                collectionOfItems.Add(new CarouselModel { ImageSource = imageFile });
            }

            //Set item template
            sfRotator.ItemTemplate = new DataTemplate(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                SfImageEditor img = new SfImageEditor();
                img.SetBinding(SfImageEditor.SourceProperty, "ImageSource");
                // Clearing first leaves only the five items added below on the toolbar.
                img.ToolbarSettings.ToolbarItems.Clear();
                                
                img.ToolbarSettings.ToolbarItemSelected += async (sender, e) =>
                {
                    if (e.ToolbarItem.Name == "NavigateLeft")
                    {
                        var x = sfRotator.SelectedIndex;
                        var n = collectionOfItems.Count;
                        x--;
                        // The double modulo wraps negatives. With x = 0 and n = 4, x-- gives -1,
                        // and (-1 % 4 + 4) % 4 = 3, the last image.
                        x = (x % n + n) % n;
                        sfRotator.SelectedIndex = x;
                    }
                    else if (e.ToolbarItem.Name == "NavigateRight")
                    {
                        var x = sfRotator.SelectedIndex;
                        var n = collectionOfItems.Count;
                        x++;
                        // With x = 3 and n = 4, x++ gives 4, which wraps to 0, the first image.
                        x = (x % n + n) % n;
                        sfRotator.SelectedIndex = x;
                    }
                    else if (e.ToolbarItem.Name == "RotateRight")
                    {                        
                        img.Rotate();
                    }
                };

                img.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem() { Name = "NavigateLeft", Text = "< Prev" });
                // The Spacing items have empty text and match no branch in the handler, so
                // selecting one does nothing.
                img.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem() { Name = "Spacing", Text = "" });
                img.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem() { Name = "RotateRight", Text = "Rotate" });
                img.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem() { Name = "Spacing", Text = "" });
                img.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem()  { Name = "NavigateRight", Text = "Next >   " });

                img.PanningMode = PanningMode.SingleFinger;
                img.HorizontalOptions = LayoutOptions.CenterAndExpand;
                img.VerticalOptions = LayoutOptions.CenterAndExpand;
                img.Margin = new Thickness(0);
                return img;
            });


            sfRotator.BindingContext = new { ImageCollection = collectionOfItems };
            sfRotator.SetBinding(SfRotator.ItemsSourceProperty, "ImageCollection");
            // This leaves the Prev and Next toolbar items as the only way to change images.
            sfRotator.EnableSwiping = false;
             
            Title = "Images";
        }


        /// <summary>
        /// OnAppearing only calls the base behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
