/*
 * Holds one chapter of a DVD title: its number, its raw and cleaned titles, and a start position
 * in seconds taken from a bracketed time in the raw title. Read builds a chapter from a "chapter"
 * XML element. The RawTitle setter derives Title, and Position when it finds a time, as side
 * effects, so setting RawTitle after either one overwrites it. CompareTo orders chapters by number
 * and then by title.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft
{
    /// <summary>
    /// A chapter of a disc.
    /// </summary>
    [DataContract(Name="MicrosoftDVDChapter", Namespace="http://www.alvotor.com/2011")]
    public class MicrosoftDVDChapter : IComparable<MicrosoftDVDChapter>
    {
        #region Public Properties

        private int _number = 0;
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        [DataMember]
        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
            }
        }
        /// <summary>
        /// Gets or sets the raw title.
        /// </summary>
        /// <value>
        /// The raw title.
        /// </value>
        [DataMember]
        public string RawTitle
        {
            get
            {
                return _rawTitle;
            }
            set
            {
                // With DataContractSerializer, members are restored in name order (Number,
                // Position, RawTitle, Title), so this setter runs after Position is restored and
                // the stored Title then replaces the cleaned one.
                _rawTitle = value;
                this.Title = TextTool.RawTitle_Clean(value);

                // Only the first '[' and the first ']' count, and the '[' must come first;
                // otherwise Position keeps its previous value.
                int p1 = _rawTitle.IndexOf('[');
                int p2 = _rawTitle.IndexOf(']');
                if ((p1 >= 0) &&
                    (p1 < p2))
                {
                    string s = _rawTitle.SafeSubstring(p1 + 1,
                                                       p2 - p1 - 1,
                                                       "");
                    if (s != null)
                    {
                        // The text between the brackets splits on ':' into hours, minutes and
                        // seconds counted from the right; for example "1:02:03" gives 3600 + 120 +
                        // 3 = 3723 and "4:05" gives 245.
                        string[] sa = Regex.Split(s, ":");

                        int hr = 0;
                        int mn = 0;
                        int se = 0;

                        // A piece that fails to parse stays 0 while the others still count, so
                        // "1:xx:03" gives 3603; four or more pieces match no case and set Position
                        // to 0.
                        if (sa.Length == 3)
                        {
                            try
                            {
                                hr = int.Parse(sa[0]);
                            }
                            catch { }

                            try
                            {
                                mn = int.Parse(sa[1]);
                            }
                            catch { }

                            try
                            {
                                se = int.Parse(sa[2]);
                            }
                            catch { }
                        }

                        if (sa.Length == 2)
                        {
                            try
                            {
                                mn = int.Parse(sa[0]);
                            }
                            catch { }

                            try
                            {
                                se = int.Parse(sa[1]);
                            }
                            catch { }
                        }

                        if (sa.Length == 1)
                        {
                            try
                            {
                                se = int.Parse(sa[0]);
                            }
                            catch { }
                        }

                        int total = (hr * 60 * 60) +
                                    (mn * 60) +
                                    (se);

                        this.Position = total;
                    }
                }
            }
        }
        private string _rawTitle = "";
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [DataMember]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        private string _title = "";

        private int _position = 0;
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        [DataMember]
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        #endregion

        #region IComparable<MicrosoftDVDChapter> Members

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="chapter">The chapter.</param>
        public int CompareTo(MicrosoftDVDChapter chapter)
        {
            // A null chapter compares as equal rather than sorting first.
            if (chapter == null)
            {
                return 0;
            }

            if (Number > chapter.Number)
            {
                return 1;
            }

            if (Number < chapter.Number)
            {
                return -1;
            }

            // Equal numbers fall back to the culture-sensitive string comparison of the cleaned
            // titles.
            return Title.CompareTo(chapter.Title);
        }

        #endregion

        /// <summary>
        /// Reads the specified XML node.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns></returns>
        public static MicrosoftDVDChapter Read(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }

            // The name match is exact and case-sensitive.
            if (!xmlNode.Name.Equals("chapter"))
            {
                throw new Exception("Root tag (chapter) missing");
            }

            MicrosoftDVDChapter chapter = new MicrosoftDVDChapter();

            XmlNode node;

            node = xmlNode.SelectSingleNode("chapterNum");
            if (node != null)
            {
                // A missing or non-numeric chapterNum leaves Number at 0, and
                // MicrosoftDVDTitle.AddChapter drops such chapters.
                try
                {
                    chapter.Number = int.Parse(node.InnerText);
                }
                catch
                {
                }
            }

            node = xmlNode.SelectSingleNode("chapterTitle");
            if (node != null)
            {
                // Assigned through RawTitle so that Title and Position are derived from it;
                // without this element Title stays empty and AddChapter drops the chapter as well.
                chapter.RawTitle = node.InnerText;
            }

            return chapter;
        }
    }
}
