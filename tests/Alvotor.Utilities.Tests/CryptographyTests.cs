/*
 * Exercises the cryptography helpers through round trips: Base64 and AES turn text, files and
 * streams into coded form and back, and each test checks that the restored bytes equal the input.
 * Base64 also reports progress and asks whether to continue through events, and one test uses the
 * second event to stop the work with an exception. The hash tests compare digests of "abc" against
 * fixed lowercase hex strings. They cover text, files held open by another reader, the
 * per-algorithm static helpers and the generic Hasher. Every file test works in its own folder
 * from TestFolder.Create.
 */
using System;
using System.IO;
using System.Linq;
using Alvotor.Utilities.Cryptography;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// Builds a fixed payload where byte i is i*7 plus i/256, cut to a byte; for i=300 that is
        /// (2100+1) mod 256 = 53. The i/256 term shifts the pattern every 256 bytes, so long inputs
        /// don't repeat with period 256.
        /// </summary>
        private static byte[] SampleBytes(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 256)).ToArray();
        }

        [Fact]
        public void Base64RoundTripsTextAndFilesWithProgress()
        {
            var coder = new CoderBase64();
            Assert.Equal("hello world", coder.Decode(coder.Encode("hello world")));
            // The accented text checks that Encode and Decode agree on a character encoding beyond
            // ASCII.
            Assert.Equal("café", coder.Decode(coder.Encode("café")));

            var folder = TestFolder.Create();
            var clear = new FileInfo(Path.Combine(folder.FullName, "clear.bin"));
            var coded = new FileInfo(Path.Combine(folder.FullName, "coded.txt"));
            var back = new FileInfo(Path.Combine(folder.FullName, "back.bin"));
            var bytes = SampleBytes(10000);
            File.WriteAllBytes(clear.FullName, bytes);

            var progressCalls = 0;
            coder.OnProgress += (sender, position, size) => progressCalls++;
            coder.Encode(clear, coded);
            coder.Decode(coded, back);

            // The file output must equal the framework's own Base64 of the same bytes, so the file
            // coder adds no line breaks or other framing.
            Assert.Equal(Convert.ToBase64String(bytes), File.ReadAllText(coded.FullName));
            Assert.Equal(bytes, File.ReadAllBytes(back.FullName));
            // The counter gathers calls from both the encode and the decode, so two is the least
            // the pair is expected to give.
            Assert.True(progressCalls >= 2);
        }

        [Fact]
        public void Base64StopsWhenAHandlerCancels()
        {
            var coder = new CoderBase64();
            // The handler sets the cancel flag on every call, so the first check inside Encode
            // ends the operation.
            coder.OnShouldContinue += (object sender, ref bool cancel) => cancel = true;

            // Encode throws a plain Exception instead of returning, and the test matches that
            // exact type and message.
            var error = Assert.Throws<Exception>(() => coder.Encode(new MemoryStream(SampleBytes(10000)), new MemoryStream()));
            Assert.Equal("User cancelled operation.", error.Message);
        }

        [Fact]
        public void AesRoundTripsAFileWithAPassPhrase()
        {
            var folder = TestFolder.Create();
            var clear = new FileInfo(Path.Combine(folder.FullName, "clear.bin"));
            var cypher = new FileInfo(Path.Combine(folder.FullName, "cypher.bin"));
            var back = new FileInfo(Path.Combine(folder.FullName, "back.bin"));
            var bytes = SampleBytes(1000);
            File.WriteAllBytes(clear.FullName, bytes);

            var aes = new CypherAES { PassPhrase = "secret" };
            // The 1000-byte sample must not be a whole number of blocks, so the round trip shows
            // that padding is added on encrypt and stripped again on decrypt.
            Assert.NotEqual(0, bytes.Length % aes.BlockSizeInBytes);
            aes.Encrypt(clear, cypher);
            aes.Decrypt(cypher, back);

            // Only the first 1000 bytes of the cypher file are compared because padding can make
            // it longer, and a difference shows the data was transformed.
            Assert.NotEqual(bytes, File.ReadAllBytes(cypher.FullName).Take(bytes.Length).ToArray());
            Assert.Equal(bytes, File.ReadAllBytes(back.FullName));
        }

        [Fact]
        public void AesRoundTripsTextWithAKeyAndIVFromHex()
        {
            var aes = new CypherAES();
            // 64 hex digits give the 32-byte key, and the last pair becomes Key[31]. The IV takes
            // 32 digits, which is 16 bytes.
            aes.SetKeyFromHexString("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f");
            aes.SetIVFromHexString("0f0e0d0c0b0a09080706050403020100");
            Assert.Equal(32, aes.Key.Length);
            Assert.Equal(0x1f, aes.Key[31]);

            var cypher = aes.Encrypt("hello world");
            Assert.Equal("hello world", aes.Decrypt(cypher));
            Assert.Equal("café", aes.Decrypt(aes.Encrypt("café")));
        }

        [Fact]
        public void AesWithAnotherPassPhraseDoesNotGiveTheTextBack()
        {
            const string text = "The quick brown fox jumps over the lazy dog, again and again.";
            var cypher = new CypherAES { PassPhrase = "right" }.Encrypt(text);

            string result = null;
            try
            {
                result = new CypherAES { PassPhrase = "wrong" }.Decrypt(cypher);
            }
            catch (ArgumentException)
            {
                // The padding count read from a wrongly decrypted block can exceed the length.
            }
            // The result stays null when decryption throws, so either outcome, wrong text or an
            // exception, satisfies the check.
            Assert.NotEqual(text, result);
        }

        [Fact]
        public void HashesOfTextAndFiles()
        {
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "abc.txt"));
            File.WriteAllText(file.FullName, "abc");

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashMD5.Sum("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashSHA1.Sum("abc"));
            using (File.OpenRead(file.FullName))
            {
                // Another reader holds the file open, sharing it for reading only.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashMD5.Sum(file));
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashSHA1.Sum(file));
                // The generic Hasher set to SHA1 must give the same digest as HashSHA1.Sum, and it
                // must also tolerate the open reader.
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new Hasher(CryptographicHashFunction.SHA1).Hash(file));
            }
            // Non-ASCII text checks that the static helper and the generic Hasher encode text the
            // same way before hashing.
            Assert.Equal(HashMD5.Sum("café"), new Hasher(CryptographicHashFunction.MD5).Hash("café"));
        }

        [Theory]
        [InlineData(CryptographicHashFunction.MD5, "900150983cd24fb0d6963f7d28e17f72")]
        [InlineData(CryptographicHashFunction.RIPEMD160, "8eb208f7e05d987a9b044a8e98c6b087f15a0bfc")]
        [InlineData(CryptographicHashFunction.SHA1, "a9993e364706816aba3e25717850c26c9cd0d89d")]
        [InlineData(CryptographicHashFunction.SHA256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
        [InlineData(CryptographicHashFunction.SHA384, "cb00753f45a35e8bb5a03d699ac65007272c32ab0eded1631a8b605a43ff5bed8086072ba1e7cc2358baeca134c825a7")]
        [InlineData(CryptographicHashFunction.SHA512, "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f")]
        public void HasherGivesThePublishedVectors(CryptographicHashFunction function, string expected)
        {
            // Each row pairs an algorithm with its digest of "abc" as lowercase hex with no
            // separators, which is the form Hash returns.
            Assert.Equal(expected, new Hasher(function).Hash("abc"));
        }
    }
}
