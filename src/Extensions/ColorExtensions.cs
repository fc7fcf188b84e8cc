/*
 * Converts colours to and from hex text in alpha, red, green, blue byte order, so opaque red
 * becomes "ffff0000" and reads back as the same colour.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Alvotor.Utilities.Extensions
{
    public static class ColorExtensions
    {
        public static string ToHexString(this Color source)
        {
            return new byte[] { source.A, source.R, source.G, source.B }.ToHexString();
        }

        public static Color FromHexString(string hexString)
        {
            Color color = new Color();
            var bytes = hexString.GetBytesFromHex();
            switch (bytes.Count())
            {
                case 3:
                    color = Color.FromArgb(bytes[0], bytes[1], bytes[2]);
                    break;
                case 4:
                    color = Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
                    break;
                // Any byte count other than 3 or 4 yields the empty default Color; 3 bytes give an
                // opaque RGB colour.
                default:
                    break;
            }

            return color;
        }
    }
}
