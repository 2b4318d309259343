// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView and ZXingDefaultOverlay. The phone's camera sees the picture
// in FIELDTECH_SCAN (read when scanning starts): while IsScanning, each time the view's page appears the picture is
// decoded with ZXing.Net off the UI thread, and a barcode found is raised through OnScanResult, as the camera would.
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        Page page;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            WatchForPage(this);
        }

        /// <summary>Follows the view's parents up to its page, waiting on the top one until it is placed in a page.</summary>
        void WatchForPage(Element element)
        {
            while (element.Parent != null && !(element is Page))
                element = element.Parent;
            if (element is Page found)
            {
                if (page == found)
                    return;
                if (page != null)
                    page.Appearing -= OnPageAppearing;
                page = found;
                page.Appearing += OnPageAppearing;
            }
            else
            {
                element.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Parent))
                        WatchForPage(this);
                };
            }
        }

        async void OnPageAppearing(object sender, EventArgs e)
        {
            if (IsScanning)
                await Task.Run(() =>
                {
                    var result = Decode(Environment.GetEnvironmentVariable("FIELDTECH_SCAN"));
                    if (result != null && IsScanning)
                        OnScanResult?.Invoke(result);
                });
        }

        /// <summary>The barcode in the picture file, or null when there is no picture or no barcode in it.</summary>
        static Result Decode(string picturePath)
        {
            if (string.IsNullOrEmpty(picturePath) || !System.IO.File.Exists(picturePath))
                return null;
            using (var decoded = SKBitmap.Decode(picturePath))
            {
                if (decoded == null)
                    return null;
                using (var pixels = decoded.Copy(SKColorType.Rgba8888))
                {
                    var luminance = new RGBLuminanceSource(pixels.Bytes, pixels.Width, pixels.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    return new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(luminance);
                }
            }
        }
    }

    public class ZXingDefaultOverlay : View
    {
        public string TopText { get; set; }
    }
}
