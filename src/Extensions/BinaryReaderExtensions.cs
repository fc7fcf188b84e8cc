/*
 * Reads fixed-size values and fixed-width text from a BinaryReader. Each integer reader takes the
 * value in the reader's own byte order and passes it through ByteOrderTool.ReverseBytes. The
 * string reader cuts a fixed-width ASCII field at its first zero character.
 */
using System;
using System.IO;
using System.Text;

namespace Alvotor.Utilities.Extensions
{
    public static class BinaryReaderExtensions
    {
        public static UInt16 ReadUInt16_BidEndian(this BinaryReader source) 
        {
            if (source == null) throw new Exception("source missing");
            return ByteOrderTool.ReverseBytes(source.ReadUInt16());
        }

        public static UInt32 ReadUInt32_BidEndian(this BinaryReader source) 
        {
            if (source == null) throw new Exception("source missing");
            return ByteOrderTool.ReverseBytes(source.ReadUInt32());
        }

        public static UInt64 ReadUInt64_BidEndian(this BinaryReader source) 
        {
            if (source == null) throw new Exception("source missing");
            return ByteOrderTool.ReverseBytes(source.ReadUInt64());
        }

        public static string ReadString(this BinaryReader source, int maxLength) 
        {
            if (source == null) throw new Exception("source missing");
            // Exactly maxLength bytes are consumed (fewer at end of stream) even when the text
            // ends earlier, so the next read starts after the whole field.
            string nameString = Encoding.ASCII.GetString(source.ReadBytes(maxLength)); // Read name string
            int iEndIndex = nameString.IndexOf('\0'); // See if we have a terminating zero character in the string
            if (iEndIndex >= 0)
                nameString = nameString.SafeSubstring(0, iEndIndex); // If found only read previously to terminating zero!
            return nameString;
        }
    }
}
