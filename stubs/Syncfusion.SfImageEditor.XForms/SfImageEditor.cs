// Stand-in for Syncfusion.Xamarin.SfImageEditor's SfImageEditor, done with SkiaSharp: it loads its Source picture,
// turns it, draws the shapes and the pen strokes it is given (DrawStroke is a finger on the screen) and hands the
// result to ImageSaving as PNG. Its content is its toolbar: a button per toolbar item, a tap raising ToolbarItemSelected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : ContentView
    {
        const float PenWidth = 4;

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor),
            propertyChanged: (bindable, oldValue, newValue) => ((SfImageEditor)bindable).LoadPicture());

        /// <summary>What is drawn over the picture, in order: rectangles and pen strokes, each with the pen it was drawn in.</summary>
        readonly List<(PenSettings Pen, bool IsRectangle, SKPoint[] Points)> drawings = new List<(PenSettings, bool, SKPoint[])>();
        SKBitmap picture;
        SKBitmap original;
        PenSettings pen;

        public SfImageEditor()
        {
            ToolbarSettings.Changed += ShowToolbar;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public bool EnableZooming { get; set; } = true;

        public PanningMode PanningMode { get; set; }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public event EventHandler<ImageEditedEventArgs> ImageEdited;

        void ShowToolbar()
        {
            var bar = new StackLayout { Orientation = StackOrientation.Horizontal, IsVisible = ToolbarSettings.IsVisible };
            foreach (var item in ToolbarSettings.ToolbarItems)
            {
                var button = new Button { Text = item.Text };
                button.Clicked += (sender, e) => ToolbarSettings.Select(item);
                bar.Children.Add(button);
            }
            Content = bar;
        }

        /// <summary>Decodes the picture that Source names (a file or a stream); none for a name with no file behind it.</summary>
        void LoadPicture()
        {
            original = null;
            if (Source is FileImageSource file && File.Exists(file.File))
                original = SKBitmap.Decode(file.File);
            else if (Source is IStreamImageSource stream)
                using (var data = stream.GetStreamAsync(CancellationToken.None).Result)
                    original = data == null ? null : SKBitmap.Decode(data);
            picture = original;
        }

        void Edited() => ImageEdited?.Invoke(this, new ImageEditedEventArgs());

        /// <summary>Turns the picture a quarter turn clockwise.</summary>
        public void Rotate()
        {
            if (picture == null)
                return;
            var turned = new SKBitmap(picture.Height, picture.Width);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Translate(picture.Height, 0);
                canvas.RotateDegrees(90);
                canvas.DrawBitmap(picture, 0, 0);
            }
            picture = turned;
            Edited();
        }

        /// <summary>Drops every edit: the picture as loaded, nothing drawn, no pen.</summary>
        public void Reset()
        {
            drawings.Clear();
            picture = original;
            pen = null;
        }

        /// <summary>A rectangle is drawn at once (an edit); a path arms the pen, so that the finger's strokes draw in it.</summary>
        public void AddShape(ShapeType shapeType, PenSettings settings)
        {
            if (shapeType == ShapeType.Path)
            {
                pen = settings;
                return;
            }
            var bounds = settings.Bounds;
            drawings.Add((settings, true, new[] { new SKPoint((float)bounds.Left, (float)bounds.Top), new SKPoint((float)bounds.Right, (float)bounds.Bottom) }));
            Edited();
        }

        /// <summary>What a finger drawn across the editor does: a stroke through the points in the armed pen, an edit.</summary>
        public void DrawStroke(IEnumerable<Point> points)
        {
            if (pen == null)
                return;
            drawings.Add((pen, false, points.Select(p => new SKPoint((float)p.X, (float)p.Y)).ToArray()));
            Edited();
        }

        /// <summary>
        /// Renders the picture (or, with none, the editor's background the editor's laid-out size, else as large as
        /// what is drawn) with the drawings on it and hands it to ImageSaving as a PNG stream. The one caller saves PNG
        /// at Size.Zero (the picture's own size) and stores the picture itself, so format and size change nothing and
        /// the editor writes no copy of its own.
        /// </summary>
        public void Save(string format, Size size)
        {
            var width = picture?.Width ?? (Width > 0 ? (int)Width : (int)Math.Ceiling(drawings.SelectMany(d => d.Points).Select(p => p.X + PenWidth).DefaultIfEmpty(1).Max()));
            var height = picture?.Height ?? (Height > 0 ? (int)Height : (int)Math.Ceiling(drawings.SelectMany(d => d.Points).Select(p => p.Y + PenWidth).DefaultIfEmpty(1).Max()));
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(BackgroundColor.IsDefault ? SKColors.Transparent : ToSkia(BackgroundColor, 1));
                if (picture != null)
                    canvas.DrawBitmap(picture, 0, 0);
                foreach (var (drawingPen, isRectangle, points) in drawings)
                    using (var paint = new SKPaint { Color = ToSkia(drawingPen.Color, drawingPen.Opacity), Style = SKPaintStyle.Stroke, StrokeWidth = PenWidth, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
                    {
                        if (isRectangle)
                            canvas.DrawRect(new SKRect(points[0].X, points[0].Y, points[1].X, points[1].Y), paint);
                        else
                            canvas.DrawPoints(points.Length == 1 ? SKPointMode.Points : SKPointMode.Polygon, points, paint);
                    }
                using (var image = surface.Snapshot())
                    ImageSaving?.Invoke(this, new ImageSavingEventArgs(new MemoryStream(image.Encode(SKEncodedImageFormat.Png, 100).ToArray())));
            }
        }

        static SKColor ToSkia(Color color, double opacity) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * opacity * 255));
    }
}
