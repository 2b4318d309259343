// Stand-in for Mono.Android's Android.Media: ExifInterface reading a JPEG's orientation tag, and the Orientation values.
using System.IO;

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

        const int OrientationTagId = 0x0112;

        readonly int? orientation;

        public ExifInterface(string filename)
        {
            orientation = ReadOrientation(File.ReadAllBytes(filename));
        }

        public int GetAttributeInt(string tag, int defaultValue) =>
            tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;

        /// <summary>
        /// Walks the JPEG's segments to the APP1 "Exif" one, then looks up tag 0x0112 in its first IFD (TIFF layout,
        /// "II" little-endian or "MM" big-endian). Null when the file is no JPEG or has no such tag.
        /// </summary>
        static int? ReadOrientation(byte[] file)
        {
            if (file.Length < 4 || file[0] != 0xFF || file[1] != 0xD8)
                return null;
            int position = 2;
            while (position + 4 <= file.Length && file[position] == 0xFF)
            {
                int marker = file[position + 1];
                int segmentLength = (file[position + 2] << 8) | file[position + 3];
                // Start of scan: the picture data follows and no more header segments come.
                if (marker == 0xDA)
                    return null;
                int body = position + 4;
                if (marker == 0xE1 && body + 14 <= file.Length && file[body] == 'E' && file[body + 1] == 'x' && file[body + 2] == 'i' && file[body + 3] == 'f')
                    return ReadTiffOrientation(file, body + 6, System.Math.Min(position + 2 + segmentLength, file.Length));
                position += 2 + segmentLength;
            }
            return null;
        }

        static int? ReadTiffOrientation(byte[] file, int tiff, int end)
        {
            bool littleEndian = file[tiff] == 'I';
            int Read(int at, int size)
            {
                int value = 0;
                for (int i = 0; i < size; i++)
                    value |= file[at + i] << (8 * (littleEndian ? i : size - 1 - i));
                return value;
            }
            int directory = tiff + Read(tiff + 4, 4);
            if (directory + 2 > end)
                return null;
            int count = Read(directory, 2);
            for (int i = 0; i < count; i++)
            {
                int entry = directory + 2 + 12 * i;
                if (entry + 12 > end)
                    return null;
                // A SHORT value sits in the first two bytes of the entry's value field.
                if (Read(entry, 2) == OrientationTagId)
                    return Read(entry + 8, 2);
            }
            return null;
        }
    }
}
