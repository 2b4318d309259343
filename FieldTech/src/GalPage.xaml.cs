/*
 * Android-only Xamarin.Forms page that shows the before and after photos of one work order and
 * adds new ones. Files live under Globals.DocumentDir/Images in per-work-order folders named New,
 * DlQueue, UlQueue, Downloaded and Thumbnails, built by the static path helpers.
 * RefreshGalleryPage rebuilds the view model's Images collection on the main thread. It draws
 * first from the JSON URL lists on the reloaded work-order record, then from before/after-prefixed
 * files in the New folder, and creates thumbnails as needed. Camera and gallery photos are
 * resized, written into New and queued for upload through CfServicesHub. Gallery picks arrive
 * later as an "ImagesSelected" message, while hub messages trigger refreshes only between
 * OnAppearing and OnDisappearing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using FieldTech.Dal;
using FieldTech.Tables;
using FieldTech.Droid;
using FieldTech.Bll;
using Syncfusion.ListView.XForms;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace FieldTech {
	public partial class GalPage : ContentPage {
		/// <summary>
		/// A file still present in the download queue counts as not downloaded, even if a copy
		/// already exists in Downloaded.
		/// </summary>
		public static bool IsImageDownloaded(int woRemoteId, string imageName) {
			if (IsImageDlQueued(woRemoteId, imageName))
				return false;
			if (File.Exists(Path.Combine(ImagesDownloadedDirectory(woRemoteId), imageName)))
				return true;
			return false;
		}
		public static bool IsImageDlQueued(int woRemoteId, string imageName) {
			if (File.Exists(Path.Combine(ImagesDlQueueDirectory(woRemoteId), imageName)))
				return true;
			return false;
		}
		public static bool IsThumbnailCreated(int woRemoteId, string imageName) {
			if (File.Exists(ThumbnailImageFilename(woRemoteId, imageName)))
				return true;
			return false;
		}
		/// <summary>
		/// Each folder is DocumentDir/Images/&lt;kind&gt;/&lt;remote id&gt;, so remote id 42 gives
		/// .../Images/UlQueue/42.
		/// </summary>
		public static string ImagesUlQueueDirectory(int workOrderRemoteId) => Path.Combine(Globals.DocumentDir, "Images", "UlQueue", workOrderRemoteId.ToString());
		public static string ImagesDlQueueDirectory(int workOrderRemoteId) => Path.Combine(Globals.DocumentDir, "Images", "DlQueue", workOrderRemoteId.ToString());
		public static string ImagesNewDirectory(int workOrderRemoteId) => Path.Combine(Globals.DocumentDir, "Images", "New", workOrderRemoteId.ToString());
		public static string ImagesDownloadedDirectory(int workOrderRemoteId) => Path.Combine(Globals.DocumentDir, "Images", "Downloaded", workOrderRemoteId.ToString());
		public static string ImagesThumbnailDirectory(int workOrderRemoteId) => Path.Combine(Globals.DocumentDir, "Images", "Thumbnails", workOrderRemoteId.ToString());
		public static string NewImageFilename(int workOrderRemoteId, string imageName) => Path.Combine(ImagesNewDirectory(workOrderRemoteId), imageName);
		public static string ThumbnailImageFilename(int workOrderRemoteId, string imageName) => Path.Combine(ImagesThumbnailDirectory(workOrderRemoteId), imageName);
		public static string DownloadedImageFilename(int workOrderRemoteId, string imageName) => Path.Combine(ImagesDownloadedDirectory(workOrderRemoteId), imageName);
		/// <summary>
		/// The gallery handler also removes this subscription on its first message.
		/// </summary>
		~GalPage() {
			MessagingCenter.Unsubscribe<MainActivity, List<string>>(this, "ImagesSelected");
		}
		/// <summary>
		/// Returns a new temp file holding the image turned upright according to its EXIF
		/// orientation tag. The caller owns that file and must delete it.
		/// </summary>
		public string orientateImage(string imagePath) {
			if (string.IsNullOrEmpty(imagePath))
				return null;
			// A GUID name keeps concurrent temp files distinct.
			var tempPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".jpg";
			var options = new Android.Graphics.BitmapFactory.Options();
			options.InPurgeable = true;
			Android.Graphics.Bitmap image = Android.Graphics.BitmapFactory.DecodeByteArray(File.ReadAllBytes(imagePath), 0, (int)(new FileInfo(imagePath).Length), options);
			try {
				Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
				Android.Media.ExifInterface exif = new Android.Media.ExifInterface(imagePath);
				// A missing tag reads as 0, which falls to the default case and copies the file
				// unchanged.
				int orientation = exif.GetAttributeInt(Android.Media.ExifInterface.TagOrientation, 0);
				switch (orientation) {
					case (int)Android.Media.Orientation.Normal:
						File.Copy(imagePath, tempPath);
						return tempPath;
					case (int)Android.Media.Orientation.FlipHorizontal:
						matrix.SetScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate180:
						matrix.SetRotate(180);
						break;
					case (int)Android.Media.Orientation.FlipVertical:
						matrix.SetRotate(180);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Transpose:
						matrix.SetRotate(90);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate90:
						matrix.SetRotate(90);
						break;
					case (int)Android.Media.Orientation.Transverse:
						matrix.SetRotate(-90);
						matrix.PostScale(-1, 1);
						break;
					case (int)Android.Media.Orientation.Rotate270:
						matrix.SetRotate(-90);
						break;
					default:
						File.Copy(imagePath, tempPath);
						return tempPath;
				}
				// The matrix is applied to the full-size bitmap, so a 90 or 270 degree turn swaps
				// width and height in the output.
				var bitmap = Android.Graphics.Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
				using (var stream = new MemoryStream()) {
					// PNG output ignores the quality argument, so this write is lossless. The
					// bytes are PNG even though tempPath ends in .jpg, and later decoding goes by
					// content.
					bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, stream);
					File.WriteAllBytes(tempPath, stream.ToArray());
				}
				return tempPath;
			} catch (Exception ex) {
				System.Console.WriteLine(ex.Message);
			}
			// Null is returned on failure, and the gallery selection then skips that image.
			return null;
		}
		/// <summary>
		/// Decodes the whole image only to read its pixel dimensions.
		/// </summary>
		public Size GetImageSize(string imagePath) {
			var options = new Android.Graphics.BitmapFactory.Options();
			options.InPurgeable = true;
			Android.Graphics.Bitmap image = Android.Graphics.BitmapFactory.DecodeByteArray(File.ReadAllBytes(imagePath), 0, (int)(new FileInfo(imagePath).Length), options);
			return new Size(image.Width, image.Height);
		}
		/// <summary>
		/// Scales both sides by 3,000,000 divided by the file length once the file reaches
		/// 3,000,000 bytes. For example, a 6,000,000-byte 4000x3000 image gives a ratio of 0.5 and
		/// a size of 2000x1500. Smaller files keep their size, and a zero dimension gives a fixed
		/// 1024x768.
		/// </summary>
		public Size GetReducedImageSize(string imagePath) {
			var size = GetImageSize(imagePath);
			if (size.Height == 0 || size.Width == 0)
				return new Size(1024, 768);
			var fileLength = new FileInfo(imagePath).Length;
			if (fileLength < 3000 * 1000)
				return size;
			else {
				double ratio = 3000 * 1000.0 / fileLength;
				return new Size(size.Width * ratio, size.Height * ratio);
			}
		}
		public void SubscribeGallerySelection() {
			// remove subscription if called multiple times
			MessagingCenter.Unsubscribe<MainActivity, List<string>>(this, "ImagesSelected");
			// The result comes from MainActivity as a list of file paths.
			MessagingCenter.Subscribe<MainActivity, List<string>>(this, "ImagesSelected", async(s, images) => {
				// One-shot handling: later "ImagesSelected" messages are ignored until ChoosePhoto
				// subscribes again.
				MessagingCenter.Unsubscribe<MainActivity, List<string>>(this, "ImagesSelected");
				bool answer = await DisplayAlert("Question", "Do you want to add these photos?", "Yes", "No");
				if (!answer) return;
				var vm = BindingContext as GalPageViewModel;
				await PopupNavigation.Instance.PushAsync(new PopupPage("Adding images..."));
				// Gives the popup 300 ms to show before the synchronous file work below.
				await Task.Delay(300);
				foreach (var imagePath in images) {
					App.Debug(imagePath);
					// Collects the previous image's bitmaps before the next full-size decode.
					GC.Collect();
					GC.WaitForPendingFinalizers();
					// Paths that no longer exist are skipped without notice.
					if (System.IO.File.Exists(imagePath)) {
						var newpath = orientateImage(imagePath);
						if (newpath == null) continue;
						// Names look like "before.<round-trip timestamp>.jpg". RefreshGalleryPage
						// sorts New files into tabs by this prefix.
						var filename = (vm.tabIdxShown == 0 ? "before" : "after") + "." + DateTime.Now.ToString("o") + ".jpg";
						var size = GetReducedImageSize(newpath);
						// The orientated temp file is resized to the reduced size, stored as JPEG
						// in New, and then deleted.
						System.IO.File.WriteAllBytes(Path.Combine(ImagesNewDirectory(vm.WorkOrderRecord.WorkOrderRemoteId), filename), ResizeImageAndroid(File.ReadAllBytes(newpath), (float)size.Width, (float)size.Height));
						File.Delete(newpath);
						var hub = new CfServicesHub();
						// Uses the same file name and category for the upload queue entry.
						hub.EnqueueImageUpload(vm.WorkOrderRecord, filename, vm.tabIdxShown == 0 ? "before" : "after");
					}
				}
				RefreshGalleryPage();
				if (PopupNavigation.Instance.PopupStack.Count > 0)
					await PopupNavigation.Instance.PopAllAsync();
			});
		}
		/// <summary>
		/// The local id selects the record, and its remote id names every image folder.
		/// CreateDirectory leaves existing folders untouched.
		/// </summary>
		public GalPage(int workOrderId) {
			InitializeComponent();
			var workOrderDataStore = new WorkOrderDataStore();
			var workOrderRemoteId = workOrderDataStore.Select(workOrderId).WorkOrderRemoteId;
			System.IO.Directory.CreateDirectory(ImagesNewDirectory(workOrderRemoteId));
			System.IO.Directory.CreateDirectory(ImagesDlQueueDirectory(workOrderRemoteId));
			System.IO.Directory.CreateDirectory(ImagesUlQueueDirectory(workOrderRemoteId));
			System.IO.Directory.CreateDirectory(ImagesDownloadedDirectory(workOrderRemoteId));
			System.IO.Directory.CreateDirectory(ImagesThumbnailDirectory(workOrderRemoteId));
			// tabIdxShown is 0 for Before, 1 for After and 2 for Unsent.
			BindingContext = new GalPageViewModel(this) {
				WorkOrderRecord = workOrderDataStore.Select(workOrderId),
				Images = new ObservableCollection<ListViewGalleryInfo>(),
				TabBeforeClickedCommand = new Command((obj) => {
					(BindingContext as GalPageViewModel).tabIdxShown = 0;
					// The Before and After commands also raise change notifications for the
					// segment colours, but the Unsent command does not.
					RefreshGalleryPage();
					(BindingContext as GalPageViewModel).OnPropertyChanged("SegmentBeforeColor");
					(BindingContext as GalPageViewModel).OnPropertyChanged("SegmentAfterColor");
				}),
				TabAfterClickedCommand = new Command((obj) => {
					(BindingContext as GalPageViewModel).tabIdxShown = 1;
					RefreshGalleryPage();
					(BindingContext as GalPageViewModel).OnPropertyChanged("SegmentBeforeColor");
					(BindingContext as GalPageViewModel).OnPropertyChanged("SegmentAfterColor");
				}),
				TabUnsentClickedCommand = new Command((obj) => {
					(BindingContext as GalPageViewModel).tabIdxShown = 2;
					RefreshGalleryPage();
				}),
				PhotoAction = new Command( async (obj) => {
					// Adding is blocked on Unsent because new file names only carry a before or
					// after prefix.
					if ((BindingContext as GalPageViewModel).tabIdxShown == 2) {
						await DisplayAlert("Image Gallery", "Please be on the Before or After tab", "OK");
						return;
					}
					// Cancel or dismissal returns a string that matches neither case, so nothing
					// happens.
					var action = await DisplayActionSheet("Photo Action", "Cancel", null, "From Photo Gallery", "Take Photo");
					switch (action) {
						case "From Photo Gallery":
							await ChoosePhoto();
							break;
						case "Take Photo":
							await TakePhoto();
							break;
					}
				})
			};
			GalleryListView.ItemGenerator = new ItemGeneratorExt(GalleryListView);
			GalleryListView.ItemsSource = (BindingContext as GalPageViewModel).Images;
			// Items are shown in a grid three columns wide.
			GalleryListView.LayoutManager = new GridLayout() { SpanCount = 3 };
			// Cancels selection of deselection events and of placeholder items, whose images are
			// not downloaded yet.
			GalleryListView.SelectionChanging += (sender, e) => {
				var item = e.AddedItems?.FirstOrDefault() as ListViewGalleryInfo;
				if (item == null) {
					e.Cancel = true;
					return;
				}
				var img = item.Image as FileImageSource;
				var imagename = img?.File;
				if (imagename == "galPagePlaceHolder.png")
					e.Cancel = true;
			};
			// Clearing the selection right away lets the same item be tapped again. The viewer
			// gets every item's image source plus the tapped file.
			GalleryListView.SelectionChanged += async(sender, e) => {
				var selectedItem = ((SfListView)sender).SelectedItem as ListViewGalleryInfo;
				GalleryListView.SelectedItems.Clear();
				if (selectedItem == null) return;
				var img = selectedItem.Image as FileImageSource;
				var file = img?.File;
				if (!string.IsNullOrEmpty(file)) {
					var vm = BindingContext as GalPageViewModel;
					var wo = vm.WorkOrderRecord;
					var images = (((SfListView)sender).ItemsSource as ObservableCollection<ListViewGalleryInfo>).Select((ListViewGalleryInfo v) => { return v.Image; }).ToList();
					await Navigation.PushAsync(new GalImagePage(wo, images, file));
				}
			};
		}
		protected override void OnAppearing() {
			base.OnAppearing();
			RefreshGalleryPage();
			// Paired with the unsubscribe in OnDisappearing, so hub messages refresh the page only
			// while it is shown.
			MessagingCenter.Subscribe<CfServicesHub>(this, "RefreshGalleryPage", (sender) => {
				RefreshGalleryPage();
			});
		}
		public string CreateThumbnail(int woRemoteId, string imagePath, bool force = false) {
			// An existing thumbnail is reused unless force is set. Empty or undecodable source
			// files get no thumbnail, but the thumbnail path is still returned.
			if (!IsThumbnailCreated(woRemoteId, Path.GetFileName(imagePath)) || force) {
				var fileInfo = new FileInfo(imagePath);
				// Thumbnails are always 150x112 whatever the source's aspect ratio. A zero-length
				// source yields an empty array.
				var thumbnail = fileInfo.Length > 0 ? ResizeImageAndroid(File.ReadAllBytes(imagePath), 150, 112) : new byte[0];
				if (thumbnail.Length > 0)
					File.WriteAllBytes(ThumbnailImageFilename(woRemoteId, Path.GetFileName(imagePath)), thumbnail);
			}
			return ThumbnailImageFilename(woRemoteId, Path.GetFileName(imagePath));
		}
		public void RefreshGalleryPage() {
			// Marshals onto the UI thread because the hub message and async callers may call this
			// from other threads.
			Device.BeginInvokeOnMainThread(() => {
				// Returns without rebuilding while row 4 is star-sized. This method only ever sets
				// row 4 to 0.
				if (PhotosGrid.RowDefinitions[4].Height.IsStar)
					return;
				(BindingContext as GalPageViewModel).Images.Clear();
				GalleryListView.ForceLayout();
				var workOrderDataStore = new WorkOrderDataStore();
				(BindingContext as GalPageViewModel).WorkOrderRecord = workOrderDataStore.SelectByRemoteId((BindingContext as GalPageViewModel).WorkOrderRecord.WorkOrderRemoteId);
				// All five rows collapse first. An empty gallery then shows rows 0, 1 and 3, and a
				// non-empty one shows rows 0, 2 and 3.
				PhotosGrid.RowDefinitions[0].Height = 0;
				PhotosGrid.RowDefinitions[1].Height = 0;
				PhotosGrid.RowDefinitions[2].Height = 0;
				PhotosGrid.RowDefinitions[3].Height = 0;
				PhotosGrid.RowDefinitions[4].Height = 0;
				(BindingContext as GalPageViewModel).Images.Clear();
				if (!(BindingContext as GalPageViewModel).HasAtLeastOneImage) {
					PhotosGrid.RowDefinitions[0].Height = GridLength.Auto;
					PhotosGrid.RowDefinitions[1].Height = GridLength.Star;
					PhotosGrid.RowDefinitions[3].Height = GridLength.Auto;
					return;
				}
				PhotosGrid.RowDefinitions[0].Height = GridLength.Auto;
				PhotosGrid.RowDefinitions[2].Height = GridLength.Star;
				PhotosGrid.RowDefinitions[3].Height = GridLength.Auto;
				WorkOrderTable workOrderRecord = (BindingContext as GalPageViewModel).WorkOrderRecord;
				// Both loops sit inside this check, so New files are not listed when both URL
				// fields are null.
				if (workOrderRecord?.BeforeImageUrl != null || workOrderRecord?.AfterImageUrl != null) {
					var vm = BindingContext as GalPageViewModel;
					var imageUrlArray = new List<string>();
					if (vm.tabIdxShown == 0) {
						// Each field holds a JSON array of URL strings. A null field reads as an
						// empty array, and a JSON null result is caught by the ?? below.
						imageUrlArray = JsonConvert.DeserializeObject<List<string>>(vm.WorkOrderRecord.BeforeImageUrl ?? "[]");
					} else if (vm.tabIdxShown == 1) {
						imageUrlArray = JsonConvert.DeserializeObject<List<string>>(vm.WorkOrderRecord.AfterImageUrl ?? "[]");
					} else if (vm.tabIdxShown == 2) {
						imageUrlArray = new List<string>();
					}
					foreach (var imageurl in imageUrlArray ?? new List<string>()) {
						// The local name is the last path segment of the URL.
						var imageName = Path.GetFileName(imageurl);
						var filename = DownloadedImageFilename(workOrderRecord.WorkOrderRemoteId, imageName);
						// Downloaded images get a thumbnail and a synced badge. Others get a
						// placeholder with an unsynced badge, which SelectionChanging refuses to
						// open.
						if (IsImageDownloaded(workOrderRecord.WorkOrderRemoteId, imageName)) {
							var localPath = CreateThumbnail(workOrderRecord.WorkOrderRemoteId, filename);
							AddImage(localPath, "synced.png");
						} else {
							AddImage("galPagePlaceHolder.png", "unsynced.png");
						}
					}
					// Local New files follow the server images, matched by prefix without regard
					// to case. The Unsent tab lists neither.
					foreach (var imagepath in Directory.EnumerateFiles(ImagesNewDirectory(workOrderRecord.WorkOrderRemoteId))) {
						if (Path.GetFileName(imagepath).StartsWith("before", StringComparison.OrdinalIgnoreCase) && vm.tabIdxShown == 0) {
							var localPath = CreateThumbnail(workOrderRecord.WorkOrderRemoteId, imagepath);
							AddImage(localPath, "unsynced.png");
						}
						if (Path.GetFileName(imagepath).StartsWith("after", StringComparison.OrdinalIgnoreCase) && vm.tabIdxShown == 1) {
							var localPath = CreateThumbnail(workOrderRecord.WorkOrderRemoteId, imagepath);
							AddImage(localPath, "unsynced.png");
						}
					}
				}
			});
		}
		public async Task ChoosePhoto() {
			await Plugin.Media.CrossMedia.Current.Initialize();
			if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported) {
				await DisplayAlert("Image Gallery", "No gallery available.", "OK");
				return;
			}
			// Must subscribe before opening the gallery, since the picks return only as a message.
			SubscribeGallerySelection();
			await DependencyService.Get<IMediaService>().OpenGallery();
		}
		public byte[] ResizeImage(byte[] imageData, float width, float height) {
			return ResizeImageAndroid(imageData, width, height);
		}
		/// <summary>
		/// Stretches the image to exactly width by height, truncating each to an int (2000.6
		/// becomes 2000), and encodes it as JPEG at quality 100.
		/// </summary>
		public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height) {
			// Load the bitmap 
			Android.Graphics.Bitmap originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
			// Undecodable input gives an empty array, for which CreateThumbnail writes no file.
			if (originalImage == null)
				return new MemoryStream().ToArray();
			// The last argument turns off filtering for the scale.
			Android.Graphics.Bitmap resizedImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
			using (MemoryStream ms = new MemoryStream()) {
				resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
				return ms.ToArray();
			}
		}
		/// <summary>
		/// Same pipeline as gallery picks, but with no orientation pass, confirmation or popup. The
		/// camera file's own extension is kept.
		/// </summary>
		public async Task TakePhoto() {
			await Plugin.Media.CrossMedia.Current.Initialize();
			if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported) {
				await DisplayAlert("No Camera", "No camera available.", "OK");
				return;
			}
			var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());
			if (file == null) return;
			var vm = BindingContext as GalPageViewModel;
			var filename = (vm.tabIdxShown == 0 ? "before" : "after") + "." + DateTime.Now.ToString("o") + Path.GetExtension(file.Path);
			// The reduced size is computed from the camera file as saved.
			var size = GetReducedImageSize(file.Path);
			System.IO.File.WriteAllBytes(Path.Combine(ImagesNewDirectory((BindingContext as GalPageViewModel).WorkOrderRecord.WorkOrderRemoteId), filename), ResizeImageAndroid(File.ReadAllBytes(file.Path), (float)size.Width, (float)size.Height));
			var hub = new CfServicesHub();
			hub.EnqueueImageUpload(vm.WorkOrderRecord, filename, vm.tabIdxShown == 0 ? "before" : "after");
			RefreshGalleryPage();
		}
		/// <summary>
		/// Adds an item whose image is read from the media file's stream when shown. It has no
		/// overlay badge.
		/// </summary>
		public void ShowPhoto(Plugin.Media.Abstractions.MediaFile file) {
			var PageImage = new Image { WidthRequest = 100, HeightRequest = 100, Aspect = Aspect.Fill, };
			var imgSource = ImageSource.FromStream(() => file.GetStream());
			var complete = new Image { Source = ImageSource.FromFile("unsynced.png"), Aspect = Aspect.Fill, HeightRequest = 50, WidthRequest = 50 };
			var absLayout = new AbsoluteLayout();
			absLayout.Children.Add(PageImage);
			absLayout.Children.Add(complete);
			AbsoluteLayout.SetLayoutBounds(PageImage, new Rectangle(0, 0, PageImage.Width, PageImage.Height));
			AbsoluteLayout.SetLayoutBounds(complete, new Rectangle(0, 0, 50, 50));
			complete.VerticalOptions = LayoutOptions.End;
			{
				(BindingContext as GalPageViewModel).Images.Add(new ListViewGalleryInfo {
					Image = imgSource,
				});
			}
		}
		/// <summary>
		/// Each gallery item pairs an image with an overlay badge file such as synced.png or
		/// unsynced.png.
		/// </summary>
		public void AddImage(string fileName, string overlayName) {
			var imgSource = ImageSource.FromFile(fileName);
			{
				(BindingContext as GalPageViewModel).Images.Add(new ListViewGalleryInfo {
					Image = imgSource,
					Overlay = ImageSource.FromFile(overlayName),
				});
			}
		}
		protected override void OnDisappearing() {
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<CfServicesHub>(this, "RefreshGalleryPage");
		}
	}
}
