// Stand-in for Mono.Android's Android.Graphics: the Bitmap, BitmapFactory and Matrix members the app calls,
// with the pixel work done by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        public enum CompressFormat { Jpeg, Png }

        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        public int Width => pixels.Width;
        public int Height => pixels.Height;

        /// <summary>
        /// The source's (x, y, width, height) part drawn through the matrix; the new bitmap is the size of the part's
        /// transformed bounds, so a rotation by 90 degrees swaps width and height and a mirror keeps the size.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.pixels.ColorType, source.pixels.AlphaType);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.High : SKFilterQuality.None })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                var transform = m.Value;
                canvas.Concat(ref transform);
                canvas.DrawBitmap(source.pixels, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
            }
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.pixels.ColorType, src.pixels.AlphaType), filter ? SKFilterQuality.High : SKFilterQuality.None));

        /// <summary>Writes the bitmap to the stream as PNG (quality ignored) or JPEG of the given quality (0-100).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(pixels))
            using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle() => Dispose();

        public void Dispose()
        {
            pixels?.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            /// <summary>Lets Android drop the pixels under memory pressure; the bitmap here is always kept.</summary>
            public bool InPurgeable { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        /// <summary>The bitmap in data[offset..offset+length), or null when those bytes are no picture.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using (var bytes = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
            using (var codec = SKCodec.Create(bytes))
            {
                var pixels = codec == null ? null : SKBitmap.Decode(codec);
                return pixels == null ? null : new Bitmap(pixels);
            }
        }
    }

    /// <summary>A 3x3 transform; Set* replaces it, Post* applies another transform after it.</summary>
    public class Matrix
    {
        internal SKMatrix Value = SKMatrix.Identity;

        public void SetScale(float sx, float sy) => Value = SKMatrix.CreateScale(sx, sy);

        public void SetRotate(float degrees) => Value = SKMatrix.CreateRotationDegrees(degrees);

        public void PostScale(float sx, float sy) => Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
    }
}
