/*
 * Checks how file names and disc volume labels are parsed into a title plus numbers. Each theory
 * row gives the input and every expected out value. File names yield a year, or a season with a
 * first and last episode. Volume labels yield part, disc and season numbers and whether the
 * content is TV, and any number that isn't found comes back as 0.
 */
using Alvotor.Utilities.MediaIDServices.DeductionTools;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class DeductionToolTests
    {
        /// <summary>
        /// An episode range gives both first and last, and a single episode sets both to the same
        /// number. A name with no known pattern keeps its extension as a title word. Blank input
        /// gives an empty title.
        /// </summary>
        [Theory]
        [InlineData("The.Matrix.(1999).avi", "The Matrix", false, 1999, 0, 0, 0)]
        [InlineData("Lost.S02E05-07.mkv", "Lost", true, 0, 2, 5, 7)]
        [InlineData("The_Office_s3e12.avi", "The Office", true, 0, 3, 12, 12)]
        [InlineData("holiday_video.mp4", "holiday video mp4", false, 0, 0, 0, 0)]
        [InlineData("  ", "", false, 0, 0, 0, 0)]
        public void FileNamesGiveTitlesYearsAndEpisodes(string fileName, string title, bool isTV, int year, int season, int first, int last)
        {
            string deducedTitle;
            bool deducedIsTV;
            int deducedYear, deducedSeason, deducedFirst, deducedLast;
            DeductionTool_ForFiles.Deduce_FromFileName(fileName, out deducedTitle, out deducedIsTV, out deducedYear, out deducedSeason, out deducedFirst, out deducedLast);

            Assert.Equal(title, deducedTitle);
            Assert.Equal(isTV, deducedIsTV);
            Assert.Equal(year, deducedYear);
            Assert.Equal(season, deducedSeason);
            Assert.Equal(first, deducedFirst);
            Assert.Equal(last, deducedLast);
        }

        /// <summary>
        /// A season marker, a TV collection word or a part marker sets isTV. DISC_n, Dn and the D
        /// in S5D3 give the disc number. A camel-case label is split into words, and DVD_2_CS
        /// yields no disc. A digit joined to a title word, as in MI2, stays part of the title.
        /// </summary>
        [Theory]
        [InlineData("STAR_WARS_DISC_2", "STAR WARS", false, 0, 2, 0)]
        [InlineData("LOST_SEASON_2_DISC_3", "LOST", true, 0, 3, 2)]
        [InlineData("TheMatrixReloaded", "The Matrix Reloaded", false, 0, 0, 0)]
        [InlineData("ALIEN_DVD_2_CS", "ALIEN", false, 0, 0, 0)]
        [InlineData("THE_OFFICE_TV_COLLECTION", "THE OFFICE", true, 0, 0, 0)]
        [InlineData("FRIENDS_S3_D2", "FRIENDS", true, 0, 2, 3)]
        [InlineData("24_S5D3", "24", true, 0, 3, 5)]
        [InlineData("HEROES_P2", "HEROES", true, 2, 0, 0)]
        [InlineData("friends_s1d2", "friends", true, 0, 2, 1)]
        [InlineData("MI2_DISC_1", "MI2", false, 0, 1, 0)]
        public void VolumeLabelsGiveTitlesDiscsAndSeasons(string label, string title, bool isTV, int part, int disc, int season)
        {
            string deducedTitle;
            bool deducedIsTV;
            int deducedPart, deducedDisc, deducedSeason;
            DeductionTool_ForDiscs.Deduce_FromVolumeLabel(label, out deducedTitle, out deducedIsTV, out deducedPart, out deducedDisc, out deducedSeason);

            Assert.Equal(title, deducedTitle);
            Assert.Equal(isTV, deducedIsTV);
            Assert.Equal(part, deducedPart);
            Assert.Equal(disc, deducedDisc);
            Assert.Equal(season, deducedSeason);
        }
    }
}
