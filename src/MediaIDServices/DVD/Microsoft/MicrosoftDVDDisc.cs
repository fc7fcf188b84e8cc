using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft
{
    /// <summary>
    /// A DVD disc definition.
    /// </summary>
    [DataContract(Name="MicrosoftDVDDisc", Namespace="http://www.alvotor.com/2011")]
    public class MicrosoftDVDDisc
    {
        #region Public Properties

        private float _version = 0.0F;
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [DataMember]
        public float Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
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
                _rawTitle = value;
                // Setting RawTitle also overwrites Title and AspectRatio, so reading RawTitle
                // after those fields would replace their values.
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

        private string _releaseDate = "";
        /// <summary>
        /// Gets or sets the release date.
        /// </summary>
        /// <value>
        /// The release date.
        /// </value>
        [DataMember]
        public string ReleaseDate
        {
            get
            {
                return _releaseDate;
            }
            set
            {
                // The stored value is always the formatted form, so reading it back may differ
                // from what was assigned.
                _releaseDate = TextTool.FormatReleaseDate(value);
            }
        }
        /// <summary>
        /// Exracts the release year from the release date.
        /// </summary>
        /// <value>
        /// The release year.
        /// </value>
        public int ReleaseYear
        {
            get
            {
                // Zero stands for an unknown year; the same applies to the month and day
                // properties below.
                int? year = TextTool.ExtractReleaseYear(this.ReleaseDate);
                if (year != null)
                {
                    return (int)year;
                }

                return 0;
            }
        }
        /// <summary>
        /// Exracts the release month from the release date.
        /// </summary>
        /// <value>
        /// The release month.
        /// </value>
        public int ReleaseMonth
        {
            get
            {
                int? month = TextTool.ExtractReleaseMonth(this.ReleaseDate);
                if (month != null)
                {
                    return (int)month;
                }

                return 0;
            }
        }
        /// <summary>
        /// Exracts the release day from the release date.
        /// </summary>
        /// <value>
        /// The release day.
        /// </value>
        public int ReleaseDay
        {
            get
            {
                int? day = TextTool.ExtractReleaseDay(this.ReleaseDate);
                if (day != null)
                {
                    return (int)day;
                }

                return 0;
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
        /// Names are trimmed and compared case-insensitively, so "Name" and " name " are kept once,
        /// in first-seen order.
        /// </summary>
        private void AddActor(string name)
        {
            if (_actors == null)
            {
                _actors = new List<string>();
            }

            // Empty or whitespace-only split pieces, such as from a trailing ';' or "; ", are
            // dropped here.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            name = name.Trim();

            // Do not duplicate...
            foreach (string actor in _actors)
            {
                if (actor.Equals(name,
                                 StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            _actors.Add(name);
        }

        private string _artLocation = "";
        /// <summary>
        /// Gets or sets the art location.
        /// </summary>
        /// <value>
        /// The art location.
        /// </value>
        [DataMember]
        public string ArtLocation
        {
            get
            {
                return _artLocation;
            }
            set
            {
                _artLocation = value;
            }
        }

        private List<MicrosoftDVDTitle> _titles;
        /// <summary>
        /// Gets or sets the titles.
        /// </summary>
        /// <value>
        /// The titles.
        /// </value>
        [DataMember]
        public List<MicrosoftDVDTitle> Titles
        {
            get
            {
                if (_titles == null)
                {
                    _titles = new List<MicrosoftDVDTitle>();
                }
                return _titles;
            }
            set
            {
                _titles = value;
            }
        }
        /// <summary>
        /// Titles without a positive number or a cleaned title are dropped silently; unlike
        /// chapters, the list is not sorted.
        /// </summary>
        private void AddTitle(MicrosoftDVDTitle title)
        {
            if (title == null)
            {
                return;
            }

            if (title.Number <= 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(title.Title))
            {
                return;
            }

            this.Titles.Add(title);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether [this instance is valid].
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Title))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the specified XML node.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <returns></returns>
        public static MicrosoftDVDDisc Read(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }

            if (!xmlNode.Name.Equals("MDR-DVD"))
            {
                throw new Exception("Root tag (MDR-DVD) missing");
            }

            MicrosoftDVDDisc disc = new MicrosoftDVDDisc();

            XmlNode node;

            node = xmlNode.SelectSingleNode("version");
            if (node != null)
            {
                try
                {
                    // The service writes a dot-decimal value such as "2.0", whatever the culture.
                    disc.Version = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                }
                catch { }
            }

            node = xmlNode.SelectSingleNode("dvdTitle");
            if (node != null)
            {
                disc.RawTitle = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("releaseDate");
            if (node != null)
            {
                disc.ReleaseDate = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("MPAARating");
            if (node != null)
            {
                disc.MPAARating = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("director");
            if (node != null)
            {
                disc.Director = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("studio");
            if (node != null)
            {
                disc.Studio = node.InnerText;
            }

            node = xmlNode.SelectSingleNode("genre");
            if (node != null)
            {
                disc.Genre = node.InnerText;
            }

            // Lead performers are added before the general actor list, so they come first and
            // later duplicates are skipped.
            node = xmlNode.SelectSingleNode("leadPerformers");
            if (node != null)
            {
                string[] actors = Regex.Split(node.InnerText, ";");

                foreach (string actor in actors)
                {
                    disc.AddActor(actor);
                }
            }

            node = xmlNode.SelectSingleNode("actors");
            if (node != null)
            {
                string[] actors = Regex.Split(node.InnerText, ";");

                foreach (string actor in actors)
                {
                    disc.AddActor(actor);
                }
            }

            node = xmlNode.SelectSingleNode("largeCoverParams");
            if (node != null)
            {
                disc.ArtLocation = node.InnerText;
            }
            // The small cover is used only when no large cover was given or it was empty.
            node = xmlNode.SelectSingleNode("smallCoverParams");
            if ((node != null) &&
                (String.IsNullOrEmpty(disc.ArtLocation)))
            {
                disc.ArtLocation = node.InnerText;
            }

            XmlNodeList nodeList = xmlNode.SelectNodes("title");
            foreach (XmlNode node2 in nodeList)
            {
                // A malformed title node is skipped so that one bad entry does not lose the rest
                // of the disc.
                try
                {
                    disc.AddTitle(MicrosoftDVDTitle.Read(node2));
                }
                catch { }
            }

            return disc;
        }

        #endregion
    }
}
