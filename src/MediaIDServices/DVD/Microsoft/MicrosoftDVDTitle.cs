/*
 * Models one title of a DVD disc with its metadata, actor list and chapters, built by Read from a
 * "title" XML element. Read fills the fields in document order and routes the raw title through
 * RawTitle so that Title and AspectRatio are derived from it. It merges both performer lists into
 * one de-duplicated actor list and hands each "chapter" child to MicrosoftDVDChapter.Read.
 * AddChapter admits only numbered, titled chapters and keeps the list sorted. CompareTo orders
 * titles by number, then by title.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft
{
    /// <summary>
    /// A title in a disc definition.
    /// </summary>
    [DataContract(Name="MicrosoftDVDTitle", Namespace="http://www.alvotor.com/2011")]
    public class MicrosoftDVDTitle : IComparable<MicrosoftDVDTitle>
    {
        #region Public Properties

        /// <summary>
        /// Stays 0 when titleNum is missing or unparsable, and MicrosoftDVDDisc.AddTitle rejects
        /// titles numbered 0 or below.
        /// </summary>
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

        private string _rawTitle = "";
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
                // Title and AspectRatio are recomputed by TextTool on every set. With
                // DataContractSerializer, members are restored in name order, so this setter runs
                // after AspectRatio and replaces the stored ratio with the derived one. It runs
                // before Title, whose stored value then wins.
                _rawTitle = value;
                this.Title = TextTool.RawTitle_Clean(_rawTitle);
                this.AspectRatio = TextTool.RawTitle_GetAspectRatio(_rawTitle);
            }
        }

        private string _title = "";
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

        private string _mpaaRating = "";
        /// <summary>
        /// Gets or sets the MPAA rating.
        /// </summary>
        /// <value>
        /// The MPAA rating.
        /// </value>
        [DataMember]
        public string MPAARating
        {
            get
            {
                return _mpaaRating;
            }
            set
            {
                _mpaaRating = value;
            }
        }

        private string _aspectRatio = "";
        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        /// <value>
        /// The aspect ratio.
        /// </value>
        [DataMember]
        public string AspectRatio
        {
            get
            {
                return _aspectRatio;
            }
            set
            {
                _aspectRatio = value;
            }
        }

        private string _director = "";
        /// <summary>
        /// Gets or sets the director.
        /// </summary>
        /// <value>
        /// The director.
        /// </value>
        [DataMember]
        public string Director
        {
            get
            {
                return _director;
            }
            set
            {
                _director = value;
            }
        }

        private string _studio = "";
        /// <summary>
        /// Gets or sets the studio.
        /// </summary>
        /// <value>
        /// The studio.
        /// </value>
        [DataMember]
        public string Studio
        {
            get
            {
                return _studio;
            }
            set
            {
                _studio = value;
            }
        }

        private string _genre = "";
        /// <summary>
        /// Gets or sets the genre.
        /// </summary>
        /// <value>
        /// The genre.
        /// </value>
        [DataMember]
        public string Genre
        {
            get
            {
                return _genre;
            }
            set
            {
                _genre = value;
            }
        }

        /// <summary>
        /// The getter creates the list lazily, so a null assigned through the setter is replaced by
        /// an empty list on the next read.
        /// </summary>
        private List<string> _actors;
        /// <summary>
        /// Gets or sets the actors.
        /// </summary>
        /// <value>
        /// The actors.
        /// </value>
        [DataMember]
        public List<string> Actors
        {
            get
            {
                if (_actors == null)
                {
                    _actors = new List<string>();
                }
                return _actors;
            }
            set
            {
                _actors = value;
            }
        }
        /// <summary>
        /// Names from both leadPerformers and actors pass through here, so a person listed in both
        /// appears once, in first-seen order and spelling; for example "Ann; BOB;" followed by
        /// "bob;Cy" yields Ann, BOB, Cy.
        /// </summary>
        private void AddActor(string name)
        {
            if (_actors == null)
            {
                _actors = new List<string>();
            }

            // A split piece such as the empty one after a trailing ';' is empty after trimming and
            // is skipped.
            name = name.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            name = name.Trim();

            foreach (string actor in _actors)
            {
                // Ordinal, case-insensitive match against the trimmed names already kept, checked
                // one by one for each new name.
                if (actor.Equals(name,
                                 StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            _actors.Add(name);
        }

        /// <summary>
        /// AddChapter keeps this list in CompareTo order; a list assigned through the setter is
        /// used as given and not re-sorted.
        /// </summary>
        private List<MicrosoftDVDChapter> _chapters;
        /// <summary>
        /// Gets or sets the chapters.
        /// </summary>
        /// <value>
        /// The chapters.
        /// </value>
        [DataMember]
        public List<MicrosoftDVDChapter> Chapters
        {
            get
            {
                if (_chapters == null)
                {
                    _chapters = new List<MicrosoftDVDChapter>();
                }
                return _chapters;
            }
            set
            {
                _chapters = value;
            }
        }
        /// <summary>
        /// Chapters numbered 0 or below, or with an empty cleaned title, are silently dropped; this
        /// filters out chapters whose chapterNum or chapterTitle was missing or unreadable.
        /// </summary>
        private void AddChapter(MicrosoftDVDChapter chapter)
        {
            if (chapter == null)
            {
                return;
            }

            if (chapter.Number <= 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(chapter.Title))
            {
                return;
            }

            this.Chapters.Add(chapter);
            // The list is re-sorted after every insert, so it ends ordered by number, then title,
            // whatever order the XML lists the chapters in.
            this.Chapters.Sort();
        }

        #endregion

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="title">The title.</param>
        public int CompareTo(MicrosoftDVDTitle title)
        {
            // A null title compares as equal rather than sorting first.
            if (title == null)
            {
                return 0;
            }

            if (Number > title.Number)
            {
                return 1;
            }

            if (Number < title.Number)
            {
                return -1;
            }

            // Ties on number fall back to the culture-sensitive comparison of the cleaned titles.
            return Title.CompareTo(title.Title);
        }

        /// <summary>
        /// Reads the specified XML node.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns></returns>
        public static MicrosoftDVDTitle Read(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }

            // Exact, case-sensitive name check; MicrosoftDVDDisc.Read passes only nodes selected
            // as "title" and wraps this call, so a throw just drops the title.
            if (!xmlNode.Name.Equals("title"))
            {
                throw new Exception("Root tag (title) missing");
            }

            MicrosoftDVDTitle title = new MicrosoftDVDTitle();

            XmlNode node;

            node = xmlNode.SelectSingleNode("titleNum");
            if (node != null)
            {
                // A non-numeric value leaves Number at 0, which later makes the disc reject this
                // title.
                try
                {
                    title.Number = int.Parse(node.InnerText);
                }
                catch
                {
                }
            }

            // Without titleTitle, Title stays empty and the disc rejects this title as well.
            node = xmlNode.SelectSingleNode("titleTitle");
            if (node != null)
            {
                title.RawTitle = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("MPAARating");
            if (node != null)
            {
                title.MPAARating = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("director");
            if (node != null)
            {
                title.Director = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("studio");
            if (node != null)
            {
                title.Studio = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("genre");
            if (node != null)
            {
                title.Genre = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("leadPerformers");
            if (node != null)
            {
                string[] actors = Regex.Split(node.InnerText, ";");

                foreach (string actor in actors)
                {
                    title.AddActor(actor);
                }
            }

            // Read after leadPerformers, so lead performers come first in Actors and AddActor
            // skips repeats from this list.
            node = xmlNode.SelectSingleNode("actors");
            if (node != null)
            {
                string[] actors = Regex.Split(node.InnerText, ";");

                foreach (string actor in actors)
                {
                    title.AddActor(actor);
                }
            }

            XmlNodeList nodeList = xmlNode.SelectNodes("chapter");
            // Any exception from one chapter is swallowed, so the remaining chapters still load.
            foreach (XmlNode node2 in nodeList)
            {
                try
                {
                    title.AddChapter(MicrosoftDVDChapter.Read(node2));
                }
                catch
                {
                }
            }

            return title;
        }
    }
}
