/*
 * Checks three readers of media metadata. The first is the movie hash built from a file's size and
 * its first and last 64 KB. The second is a parser that turns DVD metadata XML into a disc with
 * titles and chapters. The third reads Blu-ray disc library XML found under a drive path. The
 * Blu-ray test changes the process working directory, so its class sits in a collection that xUnit
 * runs with parallel execution turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Alvotor.Utilities.MediaIDServices.BD;
using Alvotor.Utilities.MediaIDServices.DVD.Microsoft;
using Alvotor.Utilities.MediaIDServices.OpenSubtitleID;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    /// <summary>
    /// Parallel runs are off for this collection, so no other test runs while the current directory
    /// is changed.
    /// </summary>
    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection
    {
    }

    public class MediaFileTests
    {
        [Fact]
        public void MovieHashSumsSizeHeadAndTail()
        {
            // 200000 bytes is more than twice 65536, so the head and tail windows don't overlap,
            // and i*31 mod 251 keeps the words varied.
            var bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 31 % 251)).ToArray();
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "movie.avi"));
            File.WriteAllBytes(file.FullName, bytes);

            // The published algorithm: the size plus the first and the last 64 KB read as
            // little-endian 64-bit words, wrapping on overflow.
            ulong expected = (ulong)bytes.Length;
            for (var i = 0; i < 65536; i += 8)
            {
                // Each step adds the 8-byte word at offset i of the head and the matching word of
                // the tail, which starts at length minus 65536.
                expected = unchecked(expected + BitConverter.ToUInt64(bytes, i) + BitConverter.ToUInt64(bytes, bytes.Length - 65536 + i));
            }

            // The tool returns the sum as 16 lowercase hex digits with zero padding.
            Assert.Equal(expected.ToString("x16"), OpenSubtitleIDTool.ComputeMovieHash(file));
        }

        [Fact]
        public void DvdMetadataIsRead()
        {
            var doc = new XmlDocument();
            doc.LoadXml(@"<METADATA><MDR-DVD>
                <version>2.0</version>
                <dvdTitle>Alien [WS] (1979) R1</dvdTitle>
                <releaseDate>1999 10 26</releaseDate>
                <leadPerformers>Sigourney Weaver;Tom Skerritt</leadPerformers>
                <actors>Tom Skerritt; John Hurt;</actors>
                <largeCoverParams>cov150/alien.jpg</largeCoverParams>
                <title><titleNum>1</titleNum><titleTitle>Alien</titleTitle>
                  <chapter><chapterNum>2</chapterNum><chapterTitle>Nostromo [1:02:03]</chapterTitle></chapter>
                  <chapter><chapterNum>1</chapterNum><chapterTitle>Opening [1:30]</chapterTitle></chapter>
                  <chapter><chapterNum>0</chapterNum><chapterTitle>Dropped</chapterTitle></chapter>
                </title>
                <title><titleTitle>No number</titleTitle></title>
              </MDR-DVD></METADATA>");

            // The parser strips the bracketed tag and the year from the title and turns [WS] into
            // Widescreen. It takes the year and month from the release date. It merges lead
            // performers and actors, dropping duplicates, empty names and surrounding spaces.
            var disc = MicrosoftDVDTool.ReadDisc(doc);

            Assert.Equal("Alien", disc.Title);
            Assert.Equal("Widescreen", disc.AspectRatio);
            Assert.Equal(1999, disc.ReleaseYear);
            Assert.Equal(10, disc.ReleaseMonth);
            Assert.Equal(new[] { "Sigourney Weaver", "Tom Skerritt", "John Hurt" }, disc.Actors);
            Assert.Equal("cov150/alien.jpg", disc.ArtLocation);
            // Only one title remains, so the title with no titleNum is skipped.
            var title = disc.Titles.Single();
            // Chapters are sorted by number and chapter 0 is dropped. Positions are seconds read
            // from the bracketed time, so [1:30] is 90 and [1:02:03] is 3600+120+3 = 3723.
            Assert.Equal(new[] { 1, 2 }, title.Chapters.Select(c => c.Number));
            Assert.Equal(new[] { 90, 3723 }, title.Chapters.Select(c => c.Position));
            // A document without the expected elements throws instead of giving an empty disc.
            Assert.Throws<Exception>(() => MicrosoftDVDTool.ReadDisc(new XmlDocument { InnerXml = "<OTHER/>" }));
        }
    }

    [Collection("Working directory")]
    public class BDMetadataToolTests
    {
        private const string Metadata = "<disclib xmlns=\"urn:BDA:bdmv;disclib\" xmlns:di=\"urn:BDA:bdmv;discinfo\"><di:discinfo>"
            + "<di:title><di:name>Alien Anthology</di:name></di:title><di:description>"
            + "<di:thumbnail href=\"small.jpg\" size=\"416x240\" /><di:thumbnail href=\"large.jpg\" size=\"640x360\" />"
            + "<di:thumbnail href=\"tall.jpg\" size=\"320x480\" /></di:description></di:discinfo></disclib>";

        [Fact]
        public void TitleAndLargestThumbnailAreRead()
        {
            var folder = TestFolder.Create();
            var previous = Environment.CurrentDirectory;
            try
            {
                // The tool builds the Windows path E:\BDMV\META\DL\bdmt_eng.xml. Mono's FileInfo
                // reads it as one name with backslashes, XmlDocument.Load as E:/BDMV/META/DL/...,
                // so the drive stand-in holds the file under both names.
                Environment.CurrentDirectory = folder.FullName;
                File.WriteAllText(@"E:\BDMV\META\DL\bdmt_eng.xml", Metadata);
                Directory.CreateDirectory("E:/BDMV/META/DL");
                File.WriteAllText("E:/BDMV/META/DL/bdmt_eng.xml", Metadata);

                // GetTitle takes the drive with a colon and GetInformation takes just the letter,
                // and both reach the same file under the current directory.
                Assert.Equal("Alien Anthology", BDMetadataTool.GetTitle("E:"));

                string title, thumbnail;
                BDMetadataTool.GetInformation("E", out title, out thumbnail);
                Assert.Equal("Alien Anthology", title);
                // The largest thumbnail is chosen by area: large.jpg is 640x360 = 230400 pixels,
                // while tall.jpg is taller but only 320x480 = 153600.
                Assert.Equal("large.jpg", thumbnail);

                // No file exists for drive F, and the error comes out as ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => BDMetadataTool.GetTitle("F"));
            }
            finally
            {
                // The working directory is put back in finally so later tests see the original.
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
