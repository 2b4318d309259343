/*
 * Backs the gallery page of one work order. SyncImages reads the before and after image URLs
 * stored as JSON arrays on WorkOrderRecord and queues a download for each image not yet downloaded
 * or queued. The segment colours and HasAtLeastOneImage are computed from tabIdxShown, the record
 * and the local new-images folder on each read. Nothing raises PropertyChanged by itself, so the
 * bound page refreshes only when OnPropertyChanged is called with a property name.
 */
using FieldTech.Bll;
using FieldTech.Tables;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech
{
    public class GalPageViewModel : INotifyPropertyChanged
    {

        public ICommand TabBeforeClickedCommand { get; set; }
       
        public ICommand TabAfterClickedCommand { get; set; }

        public ICommand TabUnsentClickedCommand { get; set; }

        public ICommand PhotoAction { get; set; }

        public GalPage Owner;

        public int tabIdxShown;

        public WorkOrderTable WorkOrderRecord;

        /// <summary>
        /// Each read builds a new Command.
        /// </summary>
        public ICommand SyncImages
        {
            get
            {
                return new Command(async () =>
                {
                    var current = Xamarin.Essentials.Connectivity.NetworkAccess;

                    // With no or unknown network access the user must confirm, and Cancel ends the
                    // command before anything is queued.
                    if (current == NetworkAccess.None ||
                        current == NetworkAccess.Unknown)
                    {
                        var conf = await Owner.DisplayAlert("Alert", "You are not connected to wifi, do you want to download content?", "OK", "Cancel");

                        if (!conf)
                            return;
                    }

                    // The popup stays up for a fixed three seconds and is then closed before the
                    // queueing starts.
                    await PopupNavigation.Instance.PushAsync(new PopupPage("Processing download queue..."));

                    await Task.Delay(3000);

                    await PopupNavigation.Instance.PopAllAsync();

                    var beforeUrls = JsonConvert.DeserializeObject<List<string>>(WorkOrderRecord.BeforeImageUrl);
                    var afterUrls = JsonConvert.DeserializeObject<List<string>>(WorkOrderRecord.AfterImageUrl);

                    // Union drops a URL that appears in both lists, so it is queued once.
                    foreach (var url in beforeUrls.Union(afterUrls))
                    {
                        var fileName = Path.GetFileName(url);
                                    
                        // The lookup key is the work order id plus the last path segment of the
                        // URL. Two URLs with the same file name count as the same image.
                        if (GalPage.IsImageDownloaded(WorkOrderRecord.WorkOrderRemoteId, fileName))
                            continue;

                        if (GalPage.IsImageDlQueued(WorkOrderRecord.WorkOrderRemoteId, fileName))
                            continue;

                        var hub = new CfServicesHub();

                        hub.EnqueueImageDownload(WorkOrderRecord, url, fileName);

                        // Writes an empty file named after the image into the work order's
                        // download-queue folder once the download has been handed to the hub.
                        File.WriteAllText(
                           Path.Combine(
                               GalPage.ImagesDlQueueDirectory(WorkOrderRecord.WorkOrderRemoteId),
                               fileName
                               ), string.Empty
                           );
                    }
                });
            }
        }
        
        /// <summary>
        /// Tab 0 shows this segment as white; any other index shows the orange colour.
        /// </summary>
        public Color SegmentAfterColor
        {
            get
            {
                if (tabIdxShown == 0) return Color.White;
                else return Color.FromHex("#F26539");
            }
        }

        /// <summary>
        /// The mirror of SegmentAfterColor: white only when tab 1 is shown.
        /// </summary>
        public Color SegmentBeforeColor
        {
            get
            {
                if (tabIdxShown == 1) return Color.White;                
                else return Color.FromHex("#F26539");
            }
        }

        public bool HasAtLeastOneImage
        {
            get
            {
               // Compares the raw JSON text against "[]". The new-images folder is enumerated only
               // when both URL lists are exactly "[]".
               return
                    WorkOrderRecord.AfterImageUrl != "[]" ||
                    WorkOrderRecord.BeforeImageUrl != "[]" ||
                    Directory.EnumerateFiles(GalPage.ImagesNewDirectory(WorkOrderRecord.WorkOrderRemoteId)).Count() > 0
            ;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(propertyName)
                );
        }
                
        public ObservableCollection<ListViewGalleryInfo> Images;
                
        public GalPageViewModel(GalPage owner)
        {
            Owner = owner;
        }
    }
}
