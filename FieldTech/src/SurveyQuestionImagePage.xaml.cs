/*
 * Shows a survey question answered with one or more photos: the user adds pictures from the
 * gallery or camera, sees them as thumbnails, and removes one by tapping it. The constructor reads
 * the current question and property from the survey manager service, builds the layout in code and
 * then loads the images already stored for the property. A new photo is shrunk to at most 1024
 * pixels on its longer side and saved through the service, and a 200-pixel thumbnail is cached on
 * disk under the returned resource id. ImageList and the children of ImageGrid are kept in the
 * same order, so an image's grid cell follows from its list index. Decoding and scaling use
 * Android bitmap APIs directly.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services;
using FFImageLoading.Svg.Forms;
using FieldTech.Bll.Question;
using Newtonsoft.Json;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;

namespace FieldTech {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SurveyQuestionImagePage : SurveyContentPage {
    /// <summary>
    /// Gives the storage folder for cached thumbnail files, built from the account's email address.
    /// </summary>
    private IFileProvider FileProvider;
    private Grid ImageGrid;
    /// <summary>
    /// Set once in the constructor; true gives a three-column grid that collects images, false a
    /// single image that each new one replaces.
    /// </summary>
    private readonly Boolean IsMultiImage = false;
    /// <summary>
    /// Kept in step with ImageGrid.Children: in multi mode the entry at index i is drawn at row i /
    /// 3, column i % 3.
    /// </summary>
    private List<ImageInfo> ImageList = new List<ImageInfo>();

    /// <summary>
    /// Services must be assigned before the selector, question and property are read from them, and
    /// DisplayCurrentResources must run last because it needs FileProvider and ImageGrid.
    /// </summary>
    public SurveyQuestionImagePage(ISurveyManagerService sms, ISurveyResourceManager srm) {
      InitializeComponent();
      surveyManagerService = sms;
      surveyResourceManager = srm;
      questionPageSelector = new QuestionPageSelector(surveyManagerService, surveyResourceManager);
      question = surveyManagerService.CurrentQuestion;
      property = surveyManagerService.CurrentProperty;

      // If the key is missing, emailAddress is set to null by TryGetValue.
      Globals.AccountBucket.TryGetValue("emailAddress", out String emailAddress);
      // A missing key leaves emailAddress null, and that null is passed on unchanged.
      FileProvider = new MobileFileProvider(emailAddress);


      // Compares the question's type string with the enum member's name.
      IsMultiImage = question.Type == QuestionType.multiimage.ToString();

      StackLayout navBar = SurveyCreateNavBarGrid();

      StackLayout surveyStacklayout = new StackLayout {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };

      StackLayout topStackLayout = new StackLayout {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.Start,
      };

      StackLayout middleStackLayout = new StackLayout {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.StartAndExpand
      };

      StackLayout bottomStackLayout = new StackLayout {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.End,
      };

      StackLayout buttonStackLayout = new StackLayout {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };

      Label questionLabel = new Label {
        Text = question.Verbiage,
        Margin = new Thickness(20, 0, 20, 10)
      };
      ImageGrid = new Grid {
        RowSpacing = 1,
        ColumnSpacing = 1,
        Margin = new Thickness(10, 0, 10, 10),
        Padding = new Thickness(5),
        VerticalOptions = LayoutOptions.Start
      };

      // Single mode gets no column definitions, so the row and column arithmetic elsewhere only
      // runs in multi mode, where the count is 3.
      if (IsMultiImage) {
        ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      }

      Button newImageButton = new Button {
        TextColor = Color.White,
        BackgroundColor = Color.FromHex("#1A3280"),
        HeightRequest = 80,
        FontSize = 20,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        IsVisible = true,
        Margin = new Thickness(20, 0, 20, 10),
        Command = new Command(() => OnNewImageButtonClicked())
      };

      // Missing resource strings fall back to empty text rather than null.
      newImageButton.Text = (IsMultiImage == false) ? surveyResourceManager.GetResource("addImage") ?? "" :
        surveyResourceManager.GetResource("addImages") ?? "";

      Button doneButton = new Button {
        Text = surveyResourceManager.GetResource("done") ?? "",
        TextColor = Color.White,
        BackgroundColor = Color.FromHex("#1A3280"),
        HeightRequest = 80,
        FontSize = 20,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        IsVisible = true,
        Margin = new Thickness(20, 0, 20, 10),
        Command = new Command(() => OnImageDoneClicked())
      };

      topStackLayout.Children.Add(navBar);
      topStackLayout.Children.Add(questionLabel);

      middleStackLayout.Children.Add(ImageGrid);

      buttonStackLayout.Children.Add(newImageButton);
      buttonStackLayout.Children.Add(doneButton);

      bottomStackLayout.Children.Add(buttonStackLayout);

      surveyStacklayout.Children.Add(topStackLayout);
      surveyStacklayout.Children.Add(middleStackLayout);
      surveyStacklayout.Children.Add(bottomStackLayout);
      // Top holds the nav bar and question, the middle the image grid, the bottom the two buttons.
      Content = surveyStacklayout;

      DisplayCurrentResources();
    }

    /// <summary>
    /// Multi mode fetches and shows every resource of the current property, in list order; single
    /// mode shows only the first, or nothing when the list is empty.
    /// </summary>
    private void DisplayCurrentResources() {
      List<Resource> resources = surveyManagerService.GetCurrentPropertyResourceValues();

      if (IsMultiImage == true) {
        foreach (Resource res in resources) {
          byte[] imageData = surveyManagerService.GetResource(res.Id.ToString());
          ImageInfo image = CreateAndSaveThumbnail(imageData, res.Id.ToString());
          ImageList.Add(image);
          AddImageToGrid(image);
        }
      } else {
        Resource singleRes = resources.FirstOrDefault();

        if (!MyExtensions.IsNull(singleRes)) {
          byte[] imageData = surveyManagerService.GetResource(singleRes.Id.ToString());
          ImageInfo image = CreateAndSaveThumbnail(imageData, singleRes.Id.ToString());
          ImageList.Add(image);
          AddImageToGrid(image);
        }
      }
    }

    /// <summary>
    /// The thumbnail file is named by the id alone, so an existing file is reused as-is and the
    /// source file is read only when no cached copy exists.
    /// </summary>
    private ImageInfo CreateAndSaveThumbnail(String imagePath, String id) {

      var imageThumbnailPath = Path.Combine(FileProvider.StoragePath, id);
      if (File.Exists(imageThumbnailPath)) {
        return new ImageInfo {
          ImagePath = imageThumbnailPath,
          ResourceId = id,
          ImageSize = GetImageSize(imageThumbnailPath)
        };
      }
 
      // 200 caps the longer side; for example a 3000x2000 photo gives ratio 15 and a 200x133
      // thumbnail.
      var thumbnailData = ResizeImage(File.ReadAllBytes(imagePath), 200);
      File.WriteAllBytes(imageThumbnailPath, thumbnailData);
      return new ImageInfo {
        ImagePath = imageThumbnailPath,
        ResourceId = id,
        ImageSize = GetImageSize(imageThumbnailPath)
      };
    }
    /// <summary>
    /// Same caching rule as the path overload, but for image bytes already held in memory, such as
    /// those fetched from the service.
    /// </summary>
    private ImageInfo CreateAndSaveThumbnail(Byte[] imageData, String id) {

      var imageThumbnailPath = Path.Combine(FileProvider.StoragePath, id);
      if (File.Exists(imageThumbnailPath)) {
        return new ImageInfo {
          ImagePath = imageThumbnailPath,
          ResourceId = id,
          ImageSize = GetImageSize(imageThumbnailPath)
        };
      }

      var thumbnailData = ResizeImage(imageData, 200);
      File.WriteAllBytes(imageThumbnailPath, thumbnailData);
      return new ImageInfo {
        ImagePath = imageThumbnailPath,
        ResourceId = id,
        ImageSize = GetImageSize(imageThumbnailPath)
      };
    }

    /// <summary>
    /// The full image is capped at 1024 pixels and stored; the string returned by the service
    /// becomes the resource id, and an empty or whitespace result shows nothing. The thumbnail is
    /// built from the original file rather than the resized bytes.
    /// </summary>
    private void AddImageToSurvey(String imagePath) {
      byte[] imageData = File.ReadAllBytes(imagePath);
      byte[] fullSizeData = ResizeImage(imageData, 1024);
      String imageValue = surveyManagerService.SaveImageAsValue(ResourceType.jpg, fullSizeData);

      if (!String.IsNullOrWhiteSpace(imageValue)) {
        ImageInfo image = CreateAndSaveThumbnail(imagePath, imageValue);

        // In single mode the new image becomes the only list entry; AddImageToGrid then replaces
        // the displayed image.
        if (IsMultiImage == false)
          ImageList.Clear();
        ImageList.Add(image);
        AddImageToGrid(image);
      }
    }
    /// <summary>
    /// Must be called after the image is appended to ImageList, because its cell comes from
    /// ImageList.Count - 1; for example the fifth image gives index 4, row 1, column 1.
    /// </summary>
    private void AddImageToGrid(ImageInfo image) {
      if (ImageGrid.RowDefinitions.Count == 0) {
        ImageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      }

      if (IsMultiImage) {
        var rowIndex = (ImageList.Count - 1) / ImageGrid.ColumnDefinitions.Count;
        var colIndex = (ImageList.Count - 1) % ImageGrid.ColumnDefinitions.Count;

        ImageButton imageButton = null;
        // Portrait images are limited by height, landscape and square ones by width, both to 150.
        if (image.ImageSize.Height > image.ImageSize.Width) {
          imageButton = new ImageButton {
            HeightRequest = 150,
            BackgroundColor = Color.Transparent,
            Source = image.ImagePath,
            Margin = new Thickness(5),
            Command = new Command(() => RemoveImageDialog(image.ResourceId)),
          };

        } else {
          imageButton = new ImageButton {
            WidthRequest = 150,
            BackgroundColor = Color.Transparent,
            Source = image.ImagePath,
            Margin = new Thickness(5),
            Command = new Command(() => RemoveImageDialog(image.ResourceId)),
          };
      
        }
        ImageGrid.Children.Add(imageButton, colIndex, rowIndex);
      } else {
        // Single mode redraws the first list entry at width 400, clearing whatever was shown.
        var firstImage = ImageList.FirstOrDefault();
        if (!MyExtensions.IsNull(firstImage)) {
          ImageGrid.Children.Clear();
          ImageGrid.Children.Add(new ImageButton {
            WidthRequest = 400,
            BackgroundColor = Color.Transparent,
            Source = firstImage.ImagePath,
            Margin = new Thickness(5),
            Command = new Command(() => RemoveImageDialog(firstImage.ResourceId)),
          });
        }
      }

      OnPropertyChanged("ImageGrid");
    }
    /// <summary>
    /// Called with the index the image held before it was removed from ImageList. If it was the
    /// last entry, only its button is removed; otherwise every button from that index on is removed
    /// and rebuilt so later images move back one cell. For example, removing index 1 of 5 leaves 4
    /// entries, and those at 1, 2 and 3 are placed at (row 0, col 1), (0, 2) and (1, 0).
    /// </summary>
    private void ShiftImageGrid(Int32 index) {
      if (IsMultiImage) {
        var rowIndex = index / ImageGrid.ColumnDefinitions.Count;
        var colIndex = index % ImageGrid.ColumnDefinitions.Count;

        if (index == ImageList.Count) {
          ImageGrid.Children.RemoveAt(index);
        } else {
          // Removing from the end backwards keeps the lower indexes valid while the loop runs.
          for (int i = ImageGrid.Children.Count - 1; i >= index; i--) {
            ImageGrid.Children.RemoveAt(i);
          }
          while (index <= ImageList.Count - 1) {
            rowIndex = index / ImageGrid.ColumnDefinitions.Count;
            colIndex = index % ImageGrid.ColumnDefinitions.Count;

            var image = ImageList[index];
            ImageButton imageButton = null;
            if (image.ImageSize.Height > image.ImageSize.Width) {
              imageButton = new ImageButton {
                HeightRequest = 150,
                BackgroundColor = Color.Transparent,
                Source = image.ImagePath,
                Margin = new Thickness(5),
                Command = new Command(() => RemoveImageDialog(image.ResourceId)),
              };

            } else {
              imageButton = new ImageButton {
                WidthRequest = 150,
                BackgroundColor = Color.Transparent,
                Source = image.ImagePath,
                Margin = new Thickness(5),
                Command = new Command(() => RemoveImageDialog(image.ResourceId)),
              };

            }
            ImageGrid.Children.Add(imageButton, colIndex, rowIndex);
            index++;
          }
        }
      } else {
        // Single mode holds at most one image, so clearing the grid removes it.
        ImageGrid.Children.Clear();
      }

      OnPropertyChanged("ImageGrid");
    }

    public void OnImageDoneClicked() {
      SurveyOnDoneClicked(null);
    }

    /// <summary>
    /// The chosen button's text is matched against the literal strings below; any other result,
    /// including cancel or dismissing the sheet, does nothing.
    /// </summary>
    public async void OnNewImageButtonClicked() {
      String action = await this.DisplayActionSheet(surveyResourceManager.GetResource("photoAction") ?? "",
        surveyResourceManager.GetResource("cancel") ?? "", null, surveyResourceManager.GetResource("fromPhotoGallery") ?? "", surveyResourceManager.GetResource("takePhoto") ?? "");

      switch (action) {
      case "From Photo Gallery":
        await ChoosePhoto();
        break;
      case "Take Photo":
        await TakePhoto();
        break;
      }
    }

    private async Task ChoosePhoto() {
      // The media plugin is initialised before its capability flags are checked.
      await Plugin.Media.CrossMedia.Current.Initialize();

      if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported) {
        await DisplayAlert(surveyResourceManager.GetResource("galleryAlert") ?? "", surveyResourceManager.GetResource("noGalleryAvailable") ?? "", surveyResourceManager.GetResource("ok") ?? "");
        return;
      }

      // ConfigureAwait(true) resumes on the captured UI context, which AddImageToSurvey needs
      // because it changes ImageGrid.
      var file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions() {
        SaveMetaData = false,
      }).ConfigureAwait(true);

      // A null file, as from a cancelled pick, adds nothing.
      if (file == null)
        return;
      AddImageToSurvey(file.Path);
    }
    private async Task TakePhoto() {
      await Plugin.Media.CrossMedia.Current.Initialize();

      if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported) {
        await DisplayAlert(surveyResourceManager.GetResource("cameraAlert") ?? "", surveyResourceManager.GetResource("noCameraAvailable") ?? "", surveyResourceManager.GetResource("ok") ?? "");
        return;
      }

      // Default camera options are used; only the resulting file path is read.
      var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions());

      if (file == null)
        return;
      AddImageToSurvey(file.Path);
    }

    /// <summary>
    /// After the user confirms, the list and grid change only when the service reports the value
    /// was removed. The index is taken before removal so ShiftImageGrid knows where to start
    /// rebuilding.
    /// </summary>
    private async void RemoveImageDialog(String resourceId) {
      var answer = await DisplayAlert(surveyResourceManager.GetResource("alert") ?? "", surveyResourceManager.GetResource("inspectionRemoveImage") ?? "",
        surveyResourceManager.GetResource("yes") ?? "", surveyResourceManager.GetResource("no") ?? "");
      if (answer) {
        if (surveyManagerService.RemoveImageFromValue(resourceId)) {
          ImageInfo image = ImageList.FirstOrDefault(res => res.ResourceId == resourceId);
          if (!MyExtensions.IsNull(image)) {
            int index = ImageList.IndexOf(image);
            ImageList.Remove(image);
            ShiftImageGrid(index);
          }
        }
      }
    }
    /// <summary>
    /// Decodes the whole file into a bitmap just to read its width and height, then disposes it;
    /// the file length is cast to int for the decode call.
    /// </summary>
    public Size GetImageSize(String imagePath) {
      Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
      var finfo = new FileInfo(imagePath);
      var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(File.ReadAllBytes(imagePath), 0, (int)finfo.Length, options);
      var size = new Size(bitmap.Width, bitmap.Height);
      bitmap.Dispose();
      return size;
    }

    /// <summary>
    /// Delegates to the Android implementation and passes its result back unchanged.
    /// </summary>
    public byte[] ResizeImage(byte[] imageData, float scaledDimension) {
      return ResizeImageAndroid(imageData, scaledDimension);
    }
    /// <summary>
    /// Scales the image so its longer side equals scaledDimension, keeping the aspect ratio. For
    /// example, 4000x3000 with 1024 gives ratio 3.90625 and a 1024x768 result.
    /// </summary>
    public byte[] ResizeImageAndroid(byte[] imageData, float scaledDimension) {
      // Load the bitmap
      Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
      options.InPurgeable = true;
      Android.Graphics.Bitmap originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

      int height = originalImage.Height;
      int width = originalImage.Width;

      // Calculate the image ration
      float scaleRatio = Math.Max(width / scaledDimension, height / scaledDimension);
      // Images already smaller than the limit come back as the original bytes in their original
      // format; a ratio of exactly 1 is still re-encoded.
      if (scaleRatio < 1) {
        originalImage.Recycle();
        return imageData;
      }

      double newImageHeight = Math.Floor(height / scaleRatio);
      double newImageWidth = Math.Floor(width / scaleRatio);

      // Create a resized copy of the original
      Android.Graphics.Bitmap resizedImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImage, (int)newImageWidth, (int)newImageHeight, true);
      originalImage.Recycle();
      // Save to a Byte array
      using (MemoryStream ms = new MemoryStream()) {
        // Resized output is always JPEG at quality 100.
        resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
        resizedImage.Recycle();
        return ms.ToArray();
      }
    }

    /// <summary>
    /// ImagePath points at the cached thumbnail, ResourceId is the id used to remove the value
    /// through the service, and ImageSize holds the thumbnail's dimensions, which set how it is
    /// drawn.
    /// </summary>
    private class ImageInfo {
      public String ImagePath;
      public String ResourceId;
      public Size ImageSize;
    }

    /// <summary>
    /// Both lifecycle overrides only call the base implementation.
    /// </summary>
    protected override void OnAppearing() {
      base.OnAppearing();
    }

    protected override void OnDisappearing() {
      base.OnDisappearing();
    }
  }
}
