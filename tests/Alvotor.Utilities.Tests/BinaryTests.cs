using System.Drawing;
using System.IO;
using Alvotor.Utilities.Extensions;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class BinaryTests
    {
        [Fact]
        public void ReaderReadsBigEndianNumbersAndZeroEndedText()
        {
            var bytes = new byte[] { 0x12, 0x34, 0x12, 0x34, 0x56, 0x78, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, (byte)'a', (byte)'b', 0, (byte)'c', 0xff };
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                Assert.Equal(0x1234, reader.ReadUInt16_BidEndian());
                Assert.Equal(0x12345678U, reader.ReadUInt32_BidEndian());
                Assert.Equal(0x0102030405060708UL, reader.ReadUInt64_BidEndian());
                Assert.Equal("ab", reader.ReadString(4));
                Assert.Equal(0xff, reader.ReadByte());
            }
        }

        [Fact]
        public void BitsAreSetReadAndToggled()
        {
            var bytes = new byte[2];
            bytes.SetBit(0, 1, true).SetBit(10, true);
            Assert.Equal(new byte[] { 0x02, 0x04 }, bytes);
            Assert.True(bytes.GetBit(1, 2));
            Assert.False(bytes.GetBit(0));

            bytes.ToggleBit(1).ToggleBit(0, 0);
            Assert.Equal(0x01, bytes[0]);

            bytes.SetBits(4, 7, 0x0A);
            Assert.Equal(0xA1, bytes[0]);
            Assert.Equal(10, bytes.GetBits(4, 7));
            Assert.Equal(10, bytes.GetBits(0, 4, 0, 7));
            bytes.SetBits(1, 0, 1, 3, 5);
            Assert.Equal(0x05, bytes[1]);
            Assert.Equal("a105", bytes.ToHexString());
        }

        [Fact]
        public void ColorsGoToAndFromHex()
        {
            var color = Color.FromArgb(0x80, 0x10, 0x20, 0x30);
            Assert.Equal("80102030", color.ToHexString());
            Assert.Equal(color.ToArgb(), ColorExtensions.FromHexString("80102030").ToArgb());
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), ColorExtensions.FromHexString("102030").ToArgb());
            Assert.True(ColorExtensions.FromHexString("1020").IsEmpty);
        }
    }
}
