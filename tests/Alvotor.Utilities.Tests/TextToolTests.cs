/*
 * Checks how TextTool cleans raw disc titles, detects their aspect ratio, drops filler words to
 * get keywords, and parses release dates. It also checks how TextTool makes words unique or
 * removes them, and that the TmdbMovie Name setter strips symbols.
 */
using Alvotor.Utilities.MediaIDServices;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class TextToolTests
    {
        [Theory]
        [InlineData("Alien [Special Edition] (1979) R1", "Alien")]
        [InlineData("Alien r2", "Alien")]
        [InlineData("Alien R2 Box Set", "Alien Box Set")]
        [InlineData("Alien [[Disc] 1] (Remastered (2003))", "Alien ")]
        public void RawTitlesAreCleaned(string raw, string clean)
        {
            // Bracketed and parenthesised parts, even nested ones, are removed, and so are region
            // codes in either case. The last case keeps a trailing space.
            Assert.Equal(clean, TextTool.RawTitle_Clean(raw));
        }

        [Theory]
        [InlineData("Alien [WS]", "Widescreen")]
        [InlineData("Alien widescreen", "Widescreen")]
        [InlineData("Alien P&S", "Standard")]
        [InlineData("Alien [FS] WS", "Standard")]
        [InlineData("Alien", "")]
        public void AspectRatiosAreRecognised(string raw, string aspectRatio)
        {
            // A title with both "[FS]" and "WS" gives Standard, so the full-screen marker wins. A
            // title with no marker gives an empty string.
            Assert.Equal(aspectRatio, TextTool.RawTitle_GetAspectRatio(raw));
        }

        [Fact]
        public void KeywordsDropArticlesPossessivesAndPunctuation()
        {
            // "The", "A", the possessive "'s", the colon and "[WS]" are dropped, and each kept
            // word is followed by one space.
            Assert.Equal("Hunter Moon Tale ", TextTool.RawTitle_GetKeywords("The Hunter's Moon: A Tale [WS]"));
        }

        [Fact]
        public void ReleaseDatesAreFormattedAndSplit()
        {
            // Outer spaces are trimmed and each run of spaces becomes one dash: " 2008  7 18 "
            // becomes "2008-7-18".
            var date = TextTool.FormatReleaseDate(" 2008  7 18 ");
            Assert.Equal("2008-7-18", date);
            Assert.Equal(2008, TextTool.ExtractReleaseYear(date));
            Assert.Equal(7, TextTool.ExtractReleaseMonth(date));
            Assert.Equal(18, TextTool.ExtractReleaseDay(date));

            Assert.Equal(2008, TextTool.ExtractReleaseYear("2008"));
            // A missing date part gives null, not zero, and a year that is not a number also gives
            // null.
            Assert.Null(TextTool.ExtractReleaseMonth("2008"));
            Assert.Null(TextTool.ExtractReleaseDay("2008-7"));
            Assert.Null(TextTool.ExtractReleaseYear("soon"));
        }

        [Fact]
        public void WordsAreMadeUniqueOrRemoved()
        {
            // Words are compared without regard to case, and the first spelling is kept, so
            // "ALIEN" is dropped.
            Assert.Equal(new[] { "Alien", "vs", "Predator" }, TextTool.UniqueWords(" Alien vs ALIEN Predator "));
            // Input with only whitespace gives null, not an empty array.
            Assert.Null(TextTool.UniqueWords("   "));
            // Matching ignores case, and each remaining word is followed by a single space. An
            // empty list returns the input unchanged, double space included.
            Assert.Equal("Alien Return ", TextTool.RemoveWords("The  Alien the Return", new[] { "THE" }));
            Assert.Equal("The  Alien", TextTool.RemoveWords("The  Alien", new string[0]));
        }

        [Fact]
        public void MovieNamesLoseSymbolsWithoutDoubleSpaces()
        {
            // The setter removes "-" and the apostrophe, then collapses the spaces left behind.
            var movie = new TmdbMovie { Name = "Alien - Director's Cut" };
            Assert.Equal("Alien Directors Cut", movie.Name);
        }
    }
}
