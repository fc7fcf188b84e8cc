/*
 * Treats a byte array as a bit field and formats it as hex text. Bits are addressed either by byte
 * and bit, or by one flat index where index/8 picks the byte and index%8 the bit, bit 0 being the
 * lowest-value bit of its byte. The flat overloads forward to the byte-and-bit ones, which do the
 * range checks. GetBits and SetBits walk an inclusive run of flat indices with the start index as
 * the least significant bit of the number. The setters change the array in place and return it for
 * chaining.
 */
using System;
using System.Text;

namespace Alvotor.Utilities.Extensions
{
    public static class ByteArrayExtensions
    {
        public static string ToHexString(this byte[] source)
        {
            if (source == null) throw new ArgumentNullException("source");

            var builder = new StringBuilder();
            for (var i = 0; i < source.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so { 0x0A, 0xFF } gives "0aff"; an
                // empty array gives "".
                builder.Append(source[i].ToString("x2"));
            }
            return builder.ToString();
        }


        public static string ToString(this byte[] source, Encoding encoding)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (encoding == null) encoding = Encoding.ASCII;
            return encoding.GetString(source);
        }


        public static byte[] SetBit(this byte[] self, int byteIndex, int bitIndex, bool value)
        {
            if (bitIndex < 0 || bitIndex > 7) throw new Exception("Bit index from 0 to 7!");
            if (byteIndex < 0 || byteIndex >= self.Length) throw new Exception("Byte index from 0 to Len-1!");
            
            byte byteValue = (byte) (1 << bitIndex);
            self[byteIndex] = value ? (byte) (self[byteIndex] | byteValue) : (byte) (self[byteIndex] & ~byteValue);

            return self;
        }


        public static byte[] SetBit(this byte[] self, int index, bool value)
        {
            // Flat index 10 maps to byte 1, bit 2. A negative index yields a negative byte or bit
            // part, which the range checks reject.
            return self.SetBit(index/8, index%8, value);
        }


        public static byte[] ToggleBit(this byte[] self, int byteIndex, int bitIndex)
        {
            if (bitIndex < 0 || bitIndex > 7) throw new Exception("Bit index from 0 to 7!");
            if (byteIndex < 0 || byteIndex >= self.Length) throw new Exception("Byte index from 0 to Len-1!");

            byte byteValue = (byte) (1 << bitIndex);
            self[byteIndex] ^= byteValue;
            
            return self;
        }


        public static byte[] ToggleBit(this byte[] self, int index)
        {
            return self.ToggleBit(index/8, index%8);
        }


        public static bool GetBit(this byte[] self, int byteIndex, int bitIndex)
        {
            if (bitIndex < 0 || bitIndex > 7) throw new Exception("Bit index from 0 to 7!");
            if (byteIndex < 0 || byteIndex >= self.Length) throw new Exception("Byte index from 0 to Len-1!");
            byte byteValue = (byte)(1 << bitIndex);
            return (self[byteIndex] & byteValue) != 0;
        }


        public static bool GetBit(this byte[] self, int index)
        {
            return self.GetBit(index/8, index%8);
        }



        public static int GetBits(this byte[] self, int startIndex, int stopIndex)
        {
            int valueToReturn = 0;
            // Example: bytes { 0x05 } with range 0..3 find bits 0 and 2 set, giving 1 + 4 = 5.
            for (int i = stopIndex; i >= startIndex; i--)
            {
                int power = i - startIndex;
                if (self.GetBit(i))
                {
                    valueToReturn += Convert.ToInt32(Math.Pow(2, power));
                }
            }

            return valueToReturn;
        }


        public static int GetBits(this byte[] self, int startByteIndex, int startBitIndex, int stopByteIndex, int stopBitIndex)
        {
            return self.GetBits(startByteIndex*8 + startBitIndex, stopByteIndex*8 + stopBitIndex);
        }



        public static byte[] SetBits(this byte[] self, int startIndex, int stopIndex, int value)
        {
            // Keeps only the bits that fit in the range, e.g. width 4 and value 26 leave 10. A
            // negative value leaves a negative remainder, so the range is only cleared.
            int remainingBits = value % (1 << (stopIndex - startIndex + 1));

            // clear the old value
            for (int i = stopIndex; i >= startIndex; i--) self.SetBit(i, false);

            // write the new value
            for (int i = stopIndex; i >= startIndex; i--)
            {
                int power = i - startIndex;
                // Greedy binary split from the top bit down: for range 4..7 and remainder 10, bit
                // 7 takes 8 and bit 5 takes 2, leaving 1010 in bits 4 to 7.
                if (remainingBits > 0 && remainingBits - (Convert.ToInt32(Math.Pow(2, power))) >= 0)
                {
                    remainingBits -= Convert.ToInt32(Math.Pow(2, power));
                    self.SetBit(i, true);
                }
            }

            return self;
        }


        public static byte[] SetBits(this byte[] self, int startByteIndex, int startBitIndex, int stopByteIndex, int stopBitIndex, int value)
        {
            return self.SetBits(startByteIndex*8 + startBitIndex, stopByteIndex*8 + stopBitIndex, value);
        }
    }
}
