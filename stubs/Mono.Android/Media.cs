// Stand-in for Mono.Android's Android.Media: ExifInterface reading a picture's EXIF orientation through SkiaSharp, and the Orientation values.
using SkiaSharp;

namespace Android.Media
{
    /// <summary>The EXIF orientation values: how the stored pixels must turn to stand upright.</summary>
    public enum Orientation
    {
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8,
    }

    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly int? orientation;

        /// <summary>
        /// SkiaSharp's encoded origin numbers the turns as EXIF does (TopLeft 1 = Normal … LeftBottom 8 = Rotate270); a
        /// picture with no orientation tag reads 1, a file SkiaSharp cannot decode has none.
        /// </summary>
        public ExifInterface(string filename)
        {
            using (var codec = SKCodec.Create(filename))
                orientation = codec == null ? (int?)null : (int)codec.EncodedOrigin;
        }

        public int GetAttributeInt(string tag, int defaultValue) =>
            tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;
    }
}
