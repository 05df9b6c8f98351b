/*
 * Converts PNG data URLs into WPF BitmapImage objects and parses six-digit hex color strings into
 * WPF Color values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanteLor.Utilities
{
    public static class UrlImageUtilities
    {
        private const string DataUrlPrefix = "data:image/png;base64,";
        private const string ColorPrefix = "#";

        public static BitmapImage GetImageFromBase64Url(string base64ImageContent)
        {
            MemoryStream stream = new MemoryStream(ExtractImageBytes(base64ImageContent));
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Throws ArgumentException unless the prefix matches; the comma in that prefix guarantees
        /// index 1 exists after splitting.
        /// </summary>
        public static byte[] ExtractImageBytes(string source)
        {
            if (!source.StartsWith(DataUrlPrefix))
            {
                throw new ArgumentException("Invalid image data URL");
            }
            return DecodeBase64Url(source.Split(new char[] { ',' })[1]);
        }

        private static byte[] DecodeBase64Url(string content)
        {
            // Maps the URL-safe characters '_' and '-' back to '/' and '+', then restores stripped
            // padding: a 10-character payload has remainder 2 and gains "==" to reach 12.
            string base64 = content.Replace('_', '/').Replace('-', '+');
            int remainder = base64.Length % 4;
            // A remainder of 1 gets no padding, so FromBase64String rejects it with a
            // FormatException.
            if (remainder > 1)
            {
                base64 += new string('=', 4 - remainder);
            }
            return Convert.FromBase64String(base64);
        }

        public static Color ParseColor(string source)
        {
            // The leading '#' is optional; "#FF8000" becomes "FF8000", read in pairs as red 255,
            // green 128, blue 0.
            source = source.StartsWith(ColorPrefix) ? source.Substring(1) : source;
            if (source.Length != 6)
            {
                throw new ArgumentException("Invalid color format");
            }
            byte red = ParseHexByte(0, source);
            byte green = ParseHexByte(2, source);
            byte blue = ParseHexByte(4, source);
            return Color.FromRgb(red, green, blue);
        }

        private static byte ParseHexByte(int startIndex, string source)
        {
            return byte.Parse(source.Substring(startIndex, 2), NumberStyles.HexNumber);
        }
    }
}
