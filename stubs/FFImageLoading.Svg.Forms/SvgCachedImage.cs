// Stand-in for Xamarin.FFImageLoading.Svg.Forms' SvgCachedImage: a view that holds the picture it shows (Source, bindable)
// and the loading settings the app gives it; with no screen, nothing is drawn or cached.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SvgCachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public TimeSpan? CacheDuration { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public bool? BitmapOptimizations { get; set; }
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
    }
}
