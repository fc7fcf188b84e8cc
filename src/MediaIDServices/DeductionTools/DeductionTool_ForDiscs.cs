/*
 * Splits a disc volume label into words and strips words and patterns that look like format tags,
 * TV markers, disc numbers, season numbers and part numbers. What it finds is reported through the
 * out parameters, and the remaining words become the title. A fixed sequence of passes rewrites
 * the list in place. Each pass walks backwards so that removals do not shift the indexes still to
 * visit. The passes sit in try blocks, and an exception ends the rest of its block; later passes
 * overwrite numbers that earlier ones set. For example, MYSHOW_SEASON_3_DISC_2 gives title MYSHOW,
 * season 3, disc 2 and TV true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DeductionTools
{
   public static class DeductionTool_ForDiscs
   {
      public static void Deduce_FromVolumeLabel(
            String      volumeLabel,
         out String     deducedTitle,
         out Boolean    deducedIsTV,
         out Int32      deducedPart,
         out Int32      deducedDisc,
         out Int32      deducedTVSeason)
      {
         // Every output is reset first, so an empty label returns an empty title, false and zeros.
         deducedTitle = "";
         deducedIsTV = false;
         deducedPart = 0;
         deducedDisc = 0;
         deducedTVSeason = 0;

         if (volumeLabel.IsNullOrReallyEmpty()) 
            return;

         //Split Camel case.
         volumeLabel = Regex.Replace(volumeLabel, @"([A-Z][A-Z]*)", " $1");
         // The replace puts a space before every run of capital letters A to Z, so MyMovie becomes
         // My Movie, and the Trim removes the leading space this adds before a capital first
         // letter. It also splits upper-case combined tokens such as S1D2 into S1 and D2, while
         // lower-case s1d2 stays whole.
         volumeLabel = volumeLabel.Trim();

         //Remove some special characters
         Char[] sep = { ' ', '_', '-', '<', '>', '[', ']' };
         // Empty entries are dropped, so runs of separators, such as an underscore followed by an
         // inserted space, never produce blank words.
         List<String> volumeLabelList = volumeLabel.Split(sep, StringSplitOptions.RemoveEmptyEntries).ToList();

         //Remove some very specific words
         try
         {
            // Walking from the end lets a match at p remove the words at p+1 and p without
            // disturbing the words before it, which are still to be checked.
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               // Matching ignores case but compares whole words, so CS or cs is removed while CSI
               // is kept.
               if (volumeLabelList[p].Equals("CS", StringComparison.OrdinalIgnoreCase))
               {
                  volumeLabelList.RemoveAt(p);
               }
               else if (volumeLabelList[p].Equals("BD", StringComparison.OrdinalIgnoreCase))
               {
                  // A positive number right after BD or DVD is treated as part of the tag and
                  // removed with it: MOVIE DVD 9 becomes MOVIE, while MOVIE DVD X keeps X.
                  if (p < volumeLabelList.Count - 1)
                  {
                     Int32 tmp = 0;
                     Int32.TryParse(volumeLabelList[p + 1], out tmp);
                     if (tmp > 0)
                        volumeLabelList.RemoveAt(p + 1);
                  }

                  volumeLabelList.RemoveAt(p);
               }
               else if (volumeLabelList[p].Equals("DVD", StringComparison.OrdinalIgnoreCase))
               {
                  if (p < volumeLabelList.Count - 1)
                  {
                     Int32 tmp = 0;
                     Int32.TryParse(volumeLabelList[p + 1], out tmp);
                     if (tmp > 0)
                        volumeLabelList.RemoveAt(p + 1);
                  }

                  volumeLabelList.RemoveAt(p);
               }
               else if (volumeLabelList[p].Equals("AC", StringComparison.OrdinalIgnoreCase))
               {
                  volumeLabelList.RemoveAt(p);
               }
            }
         }
         catch { }

         //Remove some very specific words, + find out if TV show
         try
         {
            // The checks are chained, so a removal ends the step and p never reads past the end.
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (volumeLabelList[p].Equals("TV", StringComparison.OrdinalIgnoreCase))
               {
                  volumeLabelList.RemoveAt(p);
                  // Each of TV, COLLECTION and COMPLETE is dropped from the title and marks the
                  // label as TV; no later step sets the flag back to false.
                  deducedIsTV = true;
               }

               else if (volumeLabelList[p].Equals("COLLECTION", StringComparison.OrdinalIgnoreCase))
               {
                  volumeLabelList.RemoveAt(p);
                  deducedIsTV = true;
               }

               else if (volumeLabelList[p].Equals("COMPLETE", StringComparison.OrdinalIgnoreCase))
               {
                  volumeLabelList.RemoveAt(p);
                  deducedIsTV = true;
               }
            }
         }
         catch { }

         //Remove enumeration related special patterns
         try
         {
            // The loop starts one before the end because it reads p+1, so a final DISC with
            // nothing after it stays in the title.
            for (Int32 p = volumeLabelList.Count - 2; p >= 0; p--)
            {
               if (volumeLabelList[p].Equals("DISC", StringComparison.OrdinalIgnoreCase))
               {
                  // A "DISC" followed by something other than a number keeps any disc number
                  // found earlier.
                  Int32 tmp = 0;
                  Int32.TryParse(volumeLabelList[p + 1], out tmp);
                  
                  if (tmp > 0)
                  {
                     // Because the walk goes backwards, the leftmost DISC n is assigned last and
                     // wins.
                     deducedDisc = tmp;
                     // The word at p+1 is removed before p, so index p still points at DISC when
                     // it is removed.
                     volumeLabelList.RemoveAt(p + 1);
                     volumeLabelList.RemoveAt(p);
                  }
               }
            }
         }
         catch { }
         try
         {
            for (Int32 p = volumeLabelList.Count - 2; p >= 0; p--)
            {
               if (volumeLabelList[p].Equals("SEASON", StringComparison.OrdinalIgnoreCase))
               {
                  // As with DISC, a failed parse keeps any season found earlier.
                  Int32 tmp = 0;
                  Int32.TryParse(volumeLabelList[p + 1], out tmp);
                  
                  if (tmp > 0)
                  {
                     deducedTVSeason = tmp;
                     // A season number found on its own also marks the label as TV.
                     deducedIsTV = true;
                     volumeLabelList.RemoveAt(p + 1);
                     volumeLabelList.RemoveAt(p);
                  }
               }
            }
         }
         catch { }

         //Enumeration related special patterns
         try
         {
            // The patterns are not anchored, so they match inside a longer word: any word holding
            // S followed by one or two digits counts as a season, and S03 gives 3.
            String season   = @"[S](?<season>\d{1,2})";
            String part     = @"[P](?<part>\d{1,2})";
            String disc     = @"(?:DISC|D)(?<disc>\d{1,2})";

            Regex  seasonRE = new Regex(season, RegexOptions.IgnoreCase);
            // Unlike the season and disc patterns, this one is case-sensitive, so only an
            // upper-case P counts as a part marker here, while the combined patterns below ignore
            // case.
            Regex  partRE   = new Regex(part, RegexOptions.None);
            Regex  discRE   = new Regex(disc, RegexOptions.IgnoreCase);

            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (seasonRE.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  // The number is read from the matched word. ToIntDef(0) gives 0 when the text
                  // is not a number.
                  deducedTVSeason = seasonRE.Match(volumeLabelList[p]).Result("${season}").ToIntDef(0);
                  // A word that also holds a disc number, such as "s1d2", is left for the disc loop.
                  if (!discRE.Match(volumeLabelList[p]).Success)
                     volumeLabelList.RemoveAt(p);
               }
            }

            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (partRE.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedPart = partRE.Match(volumeLabelList[p]).Result("${part}").ToIntDef(0);
                  if (!discRE.Match(volumeLabelList[p]).Success)
                     volumeLabelList.RemoveAt(p);
               }
            }

            // This pass removes every word holding D or DISC plus digits, including words the
            // season and part passes kept. For MyShow_s2d1, season 2 comes from the first pass and
            // disc 1 from this one, which leaves the title My Show.
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (discRE.Match(volumeLabelList[p]).Success)
               {
                  deducedDisc = discRE.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }


            // Each combined pattern is the single patterns joined with nothing between them, so a
            // word must hold them in that order, as s1p2 does for season then part; these two
            // passes only remove the word and set TV, without changing the season or part.
            String  seasonPartRE = season + part;
            Regex   seasonPartFn = new Regex(seasonPartRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (seasonPartFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  volumeLabelList.RemoveAt(p);
               }
            }

            String  partSeasonRE = part + season;
            Regex   partSeasonFn = new Regex(partSeasonRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (partSeasonFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  volumeLabelList.RemoveAt(p);
               }
            }

            
            // The combinations that include a disc pattern also overwrite deducedDisc with the
            // number read from the disc group.
            String     seasonDiscRE= season + disc;
            Regex seasonDiscFn = new Regex(seasonDiscRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (seasonDiscFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = seasonDiscFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            String     discSeasonRE= disc + season;
            Regex discSeasonFn = new Regex(discSeasonRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (discSeasonFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = discSeasonFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            // Unlike the combinations that include a season, part with disc alone does not set
            // deducedIsTV.
            String     partDiscRE  = part + disc;
            Regex partDiscFn  = new Regex(partDiscRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (partDiscFn.Match(volumeLabelList[p]).Success)
               {
                  deducedDisc = partDiscFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }
            
            String     discPartRE  = disc + part;
            Regex discPartFn  = new Regex(discPartRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (discPartFn.Match(volumeLabelList[p]).Success)
               {
                  deducedDisc = discPartFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }



            String  seasonPartDiscRE = season + part + disc;
            Regex   seasonPartDiscFn = new Regex(seasonPartDiscRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (seasonPartDiscFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = seasonPartDiscFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            String  seasonDiscPartRE = season + disc + part;
            Regex   seasonDiscPartFn = new Regex(seasonDiscPartRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (seasonDiscPartFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = seasonDiscPartFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            String  partSeasonDiscRE = part + season + disc;
            Regex   partSeasonDiscFn = new Regex(partSeasonDiscRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (partSeasonDiscFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = partSeasonDiscFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }
            
            String  partDiscSeasonRE = part + disc + season;
            Regex   partDiscSeasonFn = new Regex(partDiscSeasonRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (partDiscSeasonFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = partDiscSeasonFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            String  discPartSeasonRE = disc + part + season;
            Regex   discPartSeasonFn = new Regex(discPartSeasonRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (discPartSeasonFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = discPartSeasonFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }

            String discSeasonPartRE = disc + season + part;
            Regex discSeasonPartFn = new Regex(discSeasonPartRE, RegexOptions.IgnoreCase);
            for (Int32 p = volumeLabelList.Count - 1; p >= 0; p--)
            {
               if (discSeasonPartFn.Match(volumeLabelList[p]).Success)
               {
                  deducedIsTV = true;
                  deducedDisc = discSeasonPartFn.Match(volumeLabelList[p]).Result("${disc}").ToIntDef(0);
                  volumeLabelList.RemoveAt(p);
               }
            }
         }
         catch { }

         // The words that survive every pass are joined with single spaces, and if none survive
         // the title is empty.
         deducedTitle = String.Join(" ", volumeLabelList);
      }
   }
}
