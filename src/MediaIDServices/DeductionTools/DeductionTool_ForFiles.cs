/*
 * Guesses a title and either a TV season and episode range or a movie year from a file name. The
 * season-episode pattern is tried first, then a four-digit year in brackets. The text before the
 * first match, cleaned by CleanTitle, becomes the title, and a name that matches neither is
 * cleaned whole.
 */
using System;
using System.Text.RegularExpressions;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DeductionTools
{
   public static class DeductionTool_ForFiles
   {
      /// <summary>
      /// Clean up raw title, removing multi spaces, dots and underscores
      /// </summary>
      /// <param name="rawTitle"></param>
      /// <returns></returns>
      private static String CleanTitle(String rawTitle)
      {
         String title = rawTitle;
         title = title.Replace(@".", @" ").Replace(@"_", @" ");
         title = Regex.Replace(title, @"\s+", @" ").Trim();
         return title;
      }

      public static void Deduce_FromFileName(
            String   fileName,
         out String  deducedTitle,
         out Boolean deducedIsTV,
         out Int32   deducedMovieYear,
         out Int32   deducedTVSeason,
         out Int32   deducedTVEpisode_First,
         out Int32   deducedTVEpisode_Last)
      {
         deducedTitle = "";
         deducedIsTV = false;
         deducedMovieYear = 0;
         deducedTVSeason = 0;
         deducedTVEpisode_First = 0;
         deducedTVEpisode_Last = 0;

         if (fileName.IsNullOrReallyEmpty())
            return;

         String movieYear     = @"\((?<year>\d{4})\)";
         // Example: My.Show.S02E05-06 gives season 2 and episodes 5 to 6; without the -06 part,
         // the last-episode group is empty and becomes 0 before the fallback below.
         String tvSeasonEpisode     = @"[sS](?<season>\d{1,2})[eE](?<episode_first>\d{1,3})(\-(?<episode_last>\d{1,3}))?";

         Regex tvseasonFn = new Regex(tvSeasonEpisode, RegexOptions.None);
         Match test = tvseasonFn.Match(fileName);
         if (test.Success)
         {
            // Only the text before the match is kept, so My Show (2005) S01E02 gives the title My
            // Show (2005) and leaves the year at 0.
            deducedTitle = CleanTitle(fileName.Substring(0, test.Index));
            deducedIsTV = true;
            deducedTVSeason = tvseasonFn.Match(fileName).Result("${season}").ToIntDef(0);
            deducedTVEpisode_First = tvseasonFn.Match(fileName).Result("${episode_first}").ToIntDef(0);
            deducedTVEpisode_Last = tvseasonFn.Match(fileName).Result("${episode_last}").ToIntDef(0);
            if (deducedTVEpisode_Last <= 0)
               deducedTVEpisode_Last = deducedTVEpisode_First;

            return;
         }

         Regex movieyearFn = new Regex(movieYear, RegexOptions.None);
         test = movieyearFn.Match(fileName);
         if (test.Success)
         {
            deducedTitle = CleanTitle(fileName.Substring(0, test.Index));
            deducedIsTV = false;
            // Groups[1] is the year group, the only group in the pattern, and four digits always
            // fit in Int32, so this conversion cannot overflow.
            deducedMovieYear = Convert.ToInt32(test.Groups[1].Value);

            return;
         }

         // The whole name is cleaned here, so an extension left in fileName, as in My.Movie.mkv,
         // comes back as My Movie mkv.
         deducedTitle = CleanTitle(fileName);
         deducedIsTV = false;
      }
   }
}
