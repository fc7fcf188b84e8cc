using System;

namespace Alvotor.Utilities.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A length past the end is cut at the end. A null source, or a start or length out of
        /// range, gives defaultValue.
        /// </summary>
        public static string SafeSubstring(this string source, int startIndex, int length, string defaultValue = null)
        {
            if (source == null || startIndex < 0 || startIndex > source.Length || length < 0) return defaultValue;
            return source.Substring(startIndex, Math.Min(length, source.Length - startIndex));
        }

        /// <summary>
        /// Two hex digits a byte, the inverse of ByteArrayExtensions.ToHexString: "ff01" gives
        /// { 255, 1 }.
        /// </summary>
        public static byte[] GetBytesFromHex(this string source)
        {
            if (source == null) throw new ArgumentNullException("source");

            var bytes = new byte[source.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(source.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static string Truncate(this string source, int maxLength)
        {
            if (source == null || source.Length <= maxLength) return source;
            return source.Substring(0, maxLength);
        }

        public static bool IsNullOrReallyEmpty(this string source)
        {
            return string.IsNullOrWhiteSpace(source);
        }

        public static int ToIntDef(this string source, int defaultValue)
        {
            int value;
            return int.TryParse(source, out value) ? value : defaultValue;
        }
    }
}
