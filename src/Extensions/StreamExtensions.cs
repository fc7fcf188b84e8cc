/*
 * Copies what remains of a source stream, from its current position, into a destination. The
 * MemoryStream overloads work on the internal buffer directly, and otherwise the copy reads chunks
 * of up to 0x2000 bytes.
 */
using System;
using System.IO;

namespace Alvotor.Utilities.Extensions
{
    public static class StreamExtensions
    {
        public static void CopyTo(this Stream src, Stream dest)
        {
            int bytesRead;
            // A seekable source with nothing left gets a zero-length buffer, so the first Read
            // returns 0 and nothing is copied.
            var buffer = new byte[src.CanSeek ? Math.Min((int)(src.Length - src.Position), 0x2000) : 0x2000];
            while ((bytesRead = src.Read(buffer, 0, buffer.Length)) != 0)
                dest.Write(buffer, 0, bytesRead);
        }

        public static void CopyTo(this MemoryStream src, Stream dest)
        {
            try
            {
                int len = (int) (src.Length - src.Position);
                dest.Write(src.GetBuffer(), (int) src.Position, len);
            }

            catch (UnauthorizedAccessException)
            {
                // GetBuffer throws UnauthorizedAccessException when the stream's buffer is not
                // exposable; the cast selects the chunked Stream overload instead of recursing.
                StreamExtensions.CopyTo((Stream) src, dest);
            }
        }

        public static void CopyTo(this Stream src, MemoryStream dest)
        {
            if (src.CanSeek)
            {
                var pos = (int) dest.Position;
                // Example: dest at position 10 with 100 bytes left in src sets dest's length to
                // 110 and reads straight into indices 10 to 109 of its buffer; dest's Position
                // stays at 10.
                int length = (int) (src.Length - src.Position) + pos;
                dest.SetLength(length);

                while (pos < length)
                    pos += src.Read(dest.GetBuffer(), pos, length - pos);
            }
            else
                src.CopyTo(dest);
        }
    }
}
