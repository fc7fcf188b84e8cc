/*
 * Normalizes free-form media titles and date strings. The bracket stripper, parenthesis stripper,
 * word filter and whitespace collapser are building blocks. RawTitle_Clean chains the two
 * strippers and then drops region codes, while RawTitle_GetKeywords chains bracket stripping,
 * punctuation blanking and article removal. FormatReleaseDate joins up to three
 * whitespace-separated tokens with hyphens, and the three ExtractRelease methods read that
 * hyphenated form back by position. All methods are static and keep no state; most return null for
 * null input, but the two StrU_ sanitizers return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices
{
    public static class TextTool
    {
        #region RemoveSquareBrackets

        /// <summary>
        /// Drops every character inside square brackets, brackets included, with nesting handled by
        /// a depth counter; for example "Alien [WS] [R1]" becomes "Alien " after the final
        /// whitespace collapse. The value must not be null, because its Length is read directly.
        /// </summary>
        public static string RemoveSquareBrackets(string value)
        {
            StringBuilder rawTitle = new StringBuilder();
            // Depth of open brackets; text is kept only while it is zero or below. A stray ']'
            // pushes it negative, so the next '[' only brings it back to zero and that bracketed
            // text is kept.
            int brackets = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // The increment comes before the append and the decrement after it, so both '['
                // and ']' are seen at a positive depth and are never copied.
                if (value[i] == '[')
                {
                    brackets += 1;
                }
                if (brackets <= 0)
                {
                    rawTitle.Append(value[i]);
                }
                if (value[i] == ']')
                {
                    brackets -= 1;
                }
            }
            // Removing a bracketed tag leaves the spaces on both sides of it, so runs are
            // collapsed to one space; leading and trailing spaces are not trimmed.
            return Regex.Replace(rawTitle.ToString(), @"\s+", " ");
        }

        #endregion


        #region RemoveParentheses

        /// <summary>
        /// Same depth-counter scheme as RemoveSquareBrackets, applied to '(' and ')'; called by
        /// RawTitle_Clean, and it also needs a non-null value.
        /// </summary>
        private static string RemoveParentheses(string value)
        {
            //remove parentheses
            StringBuilder rawTitle = new StringBuilder();
            int parentheses = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '(')
                {
                    parentheses += 1;
                }
                if (parentheses <= 0)
                {
                    rawTitle.Append(value[i]);
                }
                if (value[i] == ')')
                {
                    parentheses -= 1;
                }
            }
            return Regex.Replace(rawTitle.ToString(), @"\s+", " ");
        }

        #endregion


        #region RemoveWords

        /// <summary>
        /// Rebuilds the text from its whitespace-separated words, skipping any word found in
        /// wordsToRemove under OrdinalIgnoreCase. For example "The Lord of the Rings" with { "The",
        /// "Of" } gives "Lord Rings ".
        /// </summary>
        public static string RemoveWords(string value, string[] wordsToRemove)
        {
            if (value == null)
            {
                return null;
            }
            if (wordsToRemove == null)
            {
                return value;
            }
            if (wordsToRemove.Length == 0)
            {
                return value;
            }
            //remove words
            StringBuilder rawTitle = new StringBuilder();
            // A leading whitespace run makes the first segment empty, which the check below skips.
            string[] segments = Regex.Split(value, @"\s+");
            for (int i = 0; i < segments.Length; i++)
            {
                if (!string.IsNullOrEmpty(segments[i]) && !wordsToRemove.ContainsString(segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    rawTitle.Append(segments[i]);
                    // Each kept word is followed by one space, so a non-empty result ends with a
                    // trailing space, and an empty string is returned when every word is removed.
                    rawTitle.Append(' ');
                }
            }
            return Regex.Replace(rawTitle.ToString(), @"\s+", " ");
        }

        #endregion


        #region UniqueWords

        /// <summary>
        /// Returns the distinct words in first-seen order, comparing case-insensitively and keeping
        /// the casing of the first occurrence, so "the The cat" gives ["the", "cat"]. Returns null
        /// rather than an empty list when the text is null or only whitespace.
        /// </summary>
        public static List<string> UniqueWords(string text)
        {
            if (text == null)
            {
                return null;
            }
            // Trimming first means the whitespace split cannot produce empty segments at either
            // end.
            text = text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string[] textWords = Regex.Split(text, @"\s+");
            if (textWords == null)
            {
                return null;
            }
            if (textWords.Count() <= 0)
            {
                return null;
            }
            List<string> uniqueWords = new List<string>();
            for (int i = 0; i < textWords.Length; i++)
            {
                if (!uniqueWords.ContainsString(textWords[i], StringComparison.OrdinalIgnoreCase))
                {
                    uniqueWords.Add(textWords[i]);
                }
            }
            return uniqueWords;
        }

        #endregion


        #region LegacyParsingServices

        /// <summary>
        /// Order matters: brackets and parentheses go first so that a region code left before them,
        /// as in "Alien R1 (1979)", becomes a trailing code that the next loop can strip.
        /// </summary>
        public static string RawTitle_Clean(string rawTitle)
        {
            // Clean title by removing square brackets/parentheses, and region codes (e.g. R1, R2, R0)
            if (rawTitle == null)
            {
                return null;
            }
            //remove square brackets
            rawTitle = RemoveSquareBrackets(rawTitle);
            //remove parentheses
            rawTitle = RemoveParentheses(rawTitle);
            //remove region trailer
            for (int i = 0; i <= 8; i++)
            {
                // Matching on the upper-cased copy catches " r1" as well; each number 0 to 8 is
                // tested once, in ascending order.
                if (rawTitle.ToUpper().EndsWith(" R" + i))
                {
                    // Three characters is the length of a space, 'R' and one digit, so "Alien R1"
                    // becomes "Alien".
                    rawTitle = rawTitle.SafeSubstring(0, rawTitle.Length - 3, "");
                }
            }
            //remove any occurrence of 'R1' within rawtitle
            for (int i = 0; i <= 8; i++)
            {
                // The pattern carries spaces on both sides so that a code inside a word is not
                // matched; "Alien R1 Special" becomes "Alien Special".
                string patternToFind = " R" + i + " ";
                int indexStart = rawTitle.ToUpper().IndexOf(patternToFind);
                while (indexStart >= 0)
                {
                    // Only the first three characters of the four-character match are cut, so the
                    // trailing space stays and keeps the neighbouring words apart; the search is
                    // repeated until no occurrence is left.
                    rawTitle = rawTitle.SafeSubstring(0, indexStart, "") + rawTitle.SafeSubstring(indexStart + 3, rawTitle.Length, "");
                    indexStart = rawTitle.ToUpper().IndexOf(patternToFind);
                }
            }
            //remove extra whitespace
            return Regex.Replace(rawTitle, @"\s+", " ");
        }

        /// <summary>
        /// Scans the title tokens in order and maps the first recognised tag to "Standard" or
        /// "Widescreen"; returns an empty string when no tag is present and null for null.
        /// </summary>
        public static string RawTitle_GetAspectRatio(string rawTitle)
        {
            //calculate aspect ratio
            if (rawTitle == null)
            {
                return null;
            }
            // Splitting on brackets as well as spaces lets bracketed tags match, for example
            // "Alien [WS]" yields the segments "Alien", "", "WS" and "".
            string[] segments = Regex.Split(rawTitle, @" |\[|\]");
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i].Equals("P&S", StringComparison.OrdinalIgnoreCase))
                {
                    return "Standard";
                }
                if (segments[i].Equals("FS", StringComparison.OrdinalIgnoreCase))
                {
                    return "Standard";
                }
                if (segments[i].Equals("WS", StringComparison.OrdinalIgnoreCase))
                {
                    return "Widescreen";
                }
                if (segments[i].Equals("WIDESCREEN", StringComparison.OrdinalIgnoreCase))
                {
                    return "Widescreen";
                }
            }
            return "";
        }

        /// <summary>
        /// Unlike RawTitle_Clean, parenthesized text is kept here: the parentheses themselves
        /// become spaces and their contents stay as keywords. For example "The Bride's Wedding
        /// (1950) [DVD]" gives "Bride Wedding 1950 ".
        /// </summary>
        public static string RawTitle_GetKeywords(string rawTitle)
        {
            //replace whitespace group by single space
            //remove square brackets
            //replace 's by empty space
            //remove all special characters
            //remove articles
            if (rawTitle == null)
            {
                return null;
            }
            rawTitle = RemoveSquareBrackets(rawTitle);
            // Only the exact pairs "'s" and "'S" are removed; the possessive must go before the
            // next step, which would otherwise leave a stray "s" word.
            rawTitle = rawTitle.Replace(@"'s", "");
            rawTitle = rawTitle.Replace(@"'S", "");
            // \W matches any non-word character, so punctuation becomes a space while letters,
            // digits and underscores survive.
            rawTitle = Regex.Replace(rawTitle, @"[\W]", " ");
            string[] wordsToRemove = { "A", "An", "And", "Of", "Or", "To", "The" };
            // Articles are matched case-insensitively and the result keeps the trailing space
            // added by RemoveWords.
            rawTitle = RemoveWords(rawTitle, wordsToRemove);
            return rawTitle;
        }

        //take a date from IMDb and convert it to a more manageable date format like:
        //2008-7-18
        public static string FormatReleaseDate(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder formattedReleaseDate = new StringBuilder();
            // Only the first three non-empty tokens are used and any later ones are dropped, so
            // "2008 7 18" becomes "2008-7-18" and "2008" stays "2008".
            string[] words = Regex.Split(value, @"\s+");
            List<string> realWords = new List<string>();
            foreach (string word in words)
            {
                if (!string.IsNullOrEmpty(word))
                {
                    realWords.Add(word);
                }
            }
            if (realWords.Count > 0)
            {
                formattedReleaseDate.Append(realWords[0]);
            }
            if (realWords.Count > 1)
            {
                formattedReleaseDate.Append('-');
                formattedReleaseDate.Append(realWords[1]);
                if (realWords.Count > 2)
                {
                    formattedReleaseDate.Append('-');
                    formattedReleaseDate.Append(realWords[2]);
                }
            }
            else if (realWords.Count == 0)
            {
                // Reached only when the input is empty or whitespace-only, in which case the input
                // is returned unchanged.
                formattedReleaseDate.Append(value);
            }
            return formattedReleaseDate.ToString();
        }

        /// <summary>
        /// Parses the first hyphen-separated segment; any parse failure, such as a non-numeric or
        /// empty segment, yields null instead of an exception.
        /// </summary>
        public static int? ExtractReleaseYear(string formattedReleaseDate)
        {
            if (formattedReleaseDate == null)
            {
                return null;
            }
            string[] segments = Regex.Split(formattedReleaseDate, @"-");
            if (segments == null)
            {
                return null;
            }
            if (segments.Length < 1)
            {
                return null;
            }
            try
            {
                // Convert.ToInt32 throws on text like "July" or on values outside the int range,
                // and the empty catch turns both into a null result.
                return Convert.ToInt32(segments[0]);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Needs at least two segments, so "2008" gives null and "2008-7-18" gives 7; a month
        /// written as a word also gives null.
        /// </summary>
        public static int? ExtractReleaseMonth(string formattedReleaseDate)
        {
            if (formattedReleaseDate == null)
            {
                return null;
            }
            string[] segments = Regex.Split(formattedReleaseDate, @"-");
            if (segments == null)
            {
                return null;
            }
            if (segments.Length < 2)
            {
                return null;
            }
            try
            {
                return Convert.ToInt32(segments[1]);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Needs three segments and parses the third, so "2008-7-18" gives 18 and "2008-7" gives
        /// null.
        /// </summary>
        public static int? ExtractReleaseDay(string formattedReleaseDate)
        {
            if (formattedReleaseDate == null)
            {
                return null;
            }
            string[] segments = Regex.Split(formattedReleaseDate, @"-");
            if (segments == null)
            {
                return null;
            }
            if (segments.Length < 3)
            {
                return null;
            }
            try
            {
                return Convert.ToInt32(segments[2]);
            }
            catch
            {
            }
            return null;
        }

        #endregion


        #region StringTool

        /// <summary>
        /// Collapses every whitespace run, including tabs and newlines, to one space without
        /// trimming; null becomes an empty string.
        /// </summary>
        public static string StrU_SanatizeString_RemoveExtraWhiteSpace(string value)
        {
            if (value == null)
            {
                return "";
            }
            return Regex.Replace(value, @"\s+", " ");
        }

        /// <summary>
        /// Symbols and punctuation are removed before whitespace is collapsed, so "A - B" becomes
        /// "A B".
        /// </summary>
        public static string StrU_SanatizeString_A_a1(string value)
        {
            //a1 -> remove adjacent whitespace
            //a1 -> remove special chars
            //\p{P} => any kind of punctuation character
            //\p{S} => any Unicode symbol character (symbol, math)
            if (value == null)
            {
                return "";
            }
            // Symbols and punctuation are deleted without a space in their place, so "Spider-Man"
            // becomes "SpiderMan" and "Bride's" becomes "Brides", unlike RawTitle_GetKeywords,
            // which turns them into spaces.
            value = Regex.Replace(value, @"[\p{S}\p{P}]", "");
            return StrU_SanatizeString_RemoveExtraWhiteSpace(value);
        }

        #endregion

    }
}
