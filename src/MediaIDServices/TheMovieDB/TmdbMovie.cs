/*
 * Holds one movie record parsed from a TheMovieDB XML reply and turns such a reply into a list of
 * records. ReadMovies selects every movies/movie element, ReadMovie fills a record field by field,
 * and the child readers of TmdbCategory, TmdbStudio, TmdbSpokenLanguage, TmdbCountry, TmdbImage
 * and TmdbPerson supply the nested lists. Only records whose IsValid holds are kept, so a record
 * without a positive Id is dropped. The list properties are created on first read and replaced
 * only by ReadMovie, and the derived views such as Genres, Posters and Actors filter them anew on
 * every read.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
#endregion

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    /// <summary>
    /// Scalar values from the reply are mostly kept as the raw text of their elements; only Id,
    /// RunningTime, Version, Adult, Translated and the last-modified time are converted to other
    /// types.
    /// </summary>
    public class TmdbMovie
    {
        #region Public Methods

        /// <summary>
        /// Backed by _id, which starts at -1, so a record whose id element is missing or fails to
        /// parse stays invalid.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string ImdbId { get; set; }
        /// <summary>
        /// Each assigned value is passed through TextTool.StrU_SanatizeString_A_a1 before it is
        /// stored, so the getter can return text that differs from the value set; the same holds
        /// for Name and AlternativeName.
        /// </summary>
        public string OriginalName
        {
            get
            {
                return _originalName;
            }
            set
            {
                _originalName = TextTool.StrU_SanatizeString_A_a1 (value);
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = TextTool.StrU_SanatizeString_A_a1 (value);
            }
        }
        public string AlternativeName
        {
            get
            {
                return _alternativeName;
            }
            set
            {
                _alternativeName = TextTool.StrU_SanatizeString_A_a1 (value);
            }
        }
        public string Type { get; set; }
        public string Popularity { get; set; }
        /// <summary>
        /// Nullable so that "no translated element" (null) is kept apart from an explicit false.
        /// </summary>
        public bool? Translated { get; set; }
        public bool Adult { get; set; }
        public string Language { get; set; }
        public string Url { get; set; }
        public string Votes { get; set; }
        public string Rating { get; set; }
        public string Status { get; set; }
        public string Tagline { get; set; }
        public string MPAARating { get; set; }
        public string Overview { get; set; }
        /// <summary>
        /// The getter creates an empty list on first use, so callers never see null and may add to
        /// it; the private setter lets only ReadMovie swap in a parsed list. Categories, Studios,
        /// SpokenLanguages, Countries, Images and Cast work the same way.
        /// </summary>
        public List<string> Keywords
        {
            get
            {
                if (_keywords == null) {
                    _keywords = new List<string> ();
                }
                return _keywords;
            }
            private set
            {
                _keywords = value;
            }
        }
        public string Released { get; set; }
        public int RunningTime { get; set; }
        public string Budget { get; set; }
        public string Revenue { get; set; }
        public string Homepage { get; set; }
        public string Trailer { get; set; }
        public List<TmdbCategory> Categories
        {
            get
            {
                if (_categories == null) {
                    _categories = new List<TmdbCategory> ();
                }
                return _categories;
            }
            private set
            {
                _categories = value;
            }
        }
        /// <summary>
        /// Builds a new filtered list of the categories whose Type matches "Genre" ignoring case on
        /// every read, so adding to the result does not change Categories.
        /// </summary>
        public List<TmdbCategory> Genres
        {
            get { 
                return Categories.Where (a => a.Type.Equals ("Genre", StringComparison.OrdinalIgnoreCase)).ToList (); 
            }
        }
        public List<TmdbStudio> Studios
        {
            get
            {
                if (_studios == null) {
                    _studios = new List<TmdbStudio> ();
                }
                return _studios;
            }
            private set
            {
                _studios = value;
            }
        }
        public List<TmdbSpokenLanguage> SpokenLanguages
        {
            get
            {
                if (_spokenLanguages == null) {
                    _spokenLanguages = new List<TmdbSpokenLanguage> ();
                }
                return _spokenLanguages;
            }
            private set
            {
                _spokenLanguages = value;
            }
        }
        public List<TmdbCountry> Countries
        {
            get
            {
                if (_countries == null) {
                    _countries = new List<TmdbCountry> ();
                }
                return _countries;
            }
            private set
            {
                _countries = value;
            }
        }
        public List<TmdbImage> Images
        {
            get
            {
                if (_images == null) {
                    _images = new List<TmdbImage> ();
                }
                return _images;
            }
            private set
            {
                _images = value;
            }
        }
        /// <summary>
        /// Like Backdrops, this is a fresh case-insensitive filter of Images by Type, rebuilt on
        /// each access.
        /// </summary>
        public List<TmdbImage> Posters
        {
            get
            {
                return Images.Where (a => a.Type.Equals ("Poster", StringComparison.OrdinalIgnoreCase)).ToList ();
            }
        }
        public List<TmdbImage> Backdrops
        {
            get
            {
                return Images.Where (a => a.Type.Equals ("Backdrop", StringComparison.OrdinalIgnoreCase)).ToList ();
            }
        }
        public List<TmdbPerson> Cast
        {
            get
            {
                if (_cast == null) {
                    _cast = new List<TmdbPerson> ();
                }
                return _cast;
            }
            private set
            {
                _cast = value;
            }
        }
        /// <summary>
        /// Keeps cast entries whose Job is "Actor", ignoring case, sorted ascending by Order;
        /// OrderBy is stable, so entries with equal Order keep their cast order. Directors follows
        /// the same rule.
        /// </summary>
        public List<TmdbPerson> Actors
        {
            get
            {
                return Cast.Where (a => a.Job.Equals ("Actor", StringComparison.OrdinalIgnoreCase)).OrderBy (b => b.Order).ToList ();
            }
        }
        public List<TmdbPerson> Directors
        {
            get
            {
                return Cast.Where (a => a.Job.Equals ("Director", StringComparison.OrdinalIgnoreCase)).OrderBy (b => b.Order).ToList ();
            }
        }
        public int Version { get; set; }
        /// <summary>
        /// Text view of LastModified: reading gives "" when no time is set, otherwise the current
        /// culture's default DateTime format.
        /// </summary>
        public string LastModifiedString
        {
            get
            {
                if (LastModified.HasValue == false) {
                    return "";
                }
                return LastModified.Value.ToString ();
            }
            set
            {
                DateTime temp;
                // Any text that TryParse rejects, including null or "", clears LastModified
                // instead of throwing, so a malformed timestamp only loses that field.
                if (DateTime.TryParse (value, out temp)) {
                    LastModified = temp;
                } else {
                    LastModified = null;
                }
            }
        }
        public DateTime? LastModified { get; set; }
 
        /// <summary>
        /// The only validity rule is a positive Id; names and other fields may be empty.
        /// </summary>
        public bool IsValid()
        {
            if (Id <= 0) {
                return false;
            }
            return true;
        }

        #endregion Public Methods

        #region Conversion Methods

        /// <summary>
        /// Builds one record from a movie element, reading each known child element only when it is
        /// present, so missing elements leave the defaults. It throws on a null node or a node
        /// whose name is not "movie"; ReadMovies catches both.
        /// </summary>
        private static TmdbMovie ReadMovie(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("movie").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (movie) missing");
            }
            #endregion

            // Mapping "x" to the movie element's own namespace URI lets every XPath below match
            // children in that same namespace.
            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );

            TmdbMovie movie = new TmdbMovie ();

            var node = xmlNode.SelectSingleNode ("x:popularity", man);
            if(node != null){ 
                movie.Popularity = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:translated", man);
            if(node != null){ 
                // Only the text "true", in any case, yields true; any other text present in the
                // element yields false.
                movie.Translated = node.InnerText.Equals ("true", StringComparison.OrdinalIgnoreCase); }

            node = xmlNode.SelectSingleNode ("x:adult", man);
            if(node != null){ 
                movie.Adult = node.InnerText.Equals ("true", StringComparison.OrdinalIgnoreCase); }

            node = xmlNode.SelectSingleNode ("x:language", man);
            if(node != null){ 
                movie.Language = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:original_name", man);
            if(node != null){ 
                movie.OriginalName = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:name", man);
            if(node != null){ 
                movie.Name = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:alternative_name", man);
            if(node != null){ 
                movie.AlternativeName = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:movie_type", man);
            if(node != null){ 
                movie.Type = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:id", man);
            if(node != null){ 
                // A non-numeric id is swallowed and leaves Id at -1, which IsValid later rejects;
                // runtime and version failures likewise leave those fields at 0.
                try{ movie.Id = int.Parse(node.InnerText); } catch{} }

            node = xmlNode.SelectSingleNode ("x:imdb_id", man);
            if(node != null){ 
                movie.ImdbId = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:url", man);
            if(node != null){ 
                movie.Url = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:votes", man);
            if(node != null){ 
                movie.Votes = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:rating", man);
            if(node != null){ 
                movie.Rating = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:status", man);
            if(node != null){ 
                movie.Status = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:tagline", man);
            if(node != null){ 
                movie.Tagline = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:certification", man);
            if(node != null){ 
                movie.MPAARating = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:overview", man);
            if(node != null){ 
                movie.Overview = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:keywords", man);
            if(node != null){ 
                // A keywords element replaces the list even when it holds no keyword children,
                // giving an empty list.
                movie.Keywords = new List<string> ();
                foreach (XmlNode keyword in node.SelectNodes ("x:keyword", man))
                {
                    // Keyword text comes from each keyword's name attribute; keywords without it
                    // are skipped.
                    var att = keyword.Attributes ["name"];
                    if(att != null){ 
                        movie.Keywords.Add (att.Value); }
                }
            }

            node = xmlNode.SelectSingleNode ("x:released", man);
            if(node != null){ 
                movie.Released = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:runtime", man);
            if(node != null){ 
                try{ movie.RunningTime = int.Parse(node.InnerText); } catch{} }

            node = xmlNode.SelectSingleNode ("x:budget", man);
            if(node != null){ 
                movie.Budget = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:revenue", man);
            if(node != null){ 
                movie.Revenue = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:homepage", man);
            if(node != null){ 
                movie.Homepage = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:trailer", man);
            if(node != null){ 
                movie.Trailer = node.InnerText; }

            node = xmlNode.SelectSingleNode ("x:categories", man);
            if(node != null){ 
                // An exception from any child reader, such as a mismatched tag, escapes ReadMovie,
                // so ReadMovies drops the whole movie rather than only its categories; the same
                // applies to studios, languages, countries, images and cast.
                movie.Categories = TmdbCategory.ReadCategories (node); }

            node = xmlNode.SelectSingleNode ("x:studios", man);
            if(node != null){ 
                movie.Studios = TmdbStudio.ReadStudios (node); }

            node = xmlNode.SelectSingleNode ("x:languages_spoken", man);
            if(node != null){ 
                movie.SpokenLanguages = TmdbSpokenLanguage.ReadLanguages (node); }

            node = xmlNode.SelectSingleNode ("x:countries", man);
            if(node != null){ 
                movie.Countries = TmdbCountry.ReadCountries (node); }

            node = xmlNode.SelectSingleNode ("x:images", man);
            if(node != null){ 
                movie.Images = TmdbImage.ReadImages (node); }

            node = xmlNode.SelectSingleNode ("x:cast", man);
            if(node != null){ 
                movie.Cast = TmdbPerson.ReadPersons (node); }

            node = xmlNode.SelectSingleNode ("x:version", man);
            if(node != null){ 
                try{ movie.Version = int.Parse(node.InnerText); } catch{} }

            node = xmlNode.SelectSingleNode ("x:last_modified_at", man);
            if(node != null){ 
                // Goes through LastModifiedString so unparsable timestamps become null rather than
                // failing the record.
                movie.LastModifiedString = node.InnerText; }

            return movie;
        }

        /// <summary>
        /// Parses a full reply document into movie records. It throws when the document or its root
        /// element is missing, and otherwise returns a list that may be empty but is not null.
        /// </summary>
        public static List<TmdbMovie> ReadMovies(XmlDocument doc)
        {
            #region Checks
            if (doc == null) {
                throw new ArgumentNullException ("Xml document missing");
            }

            XmlNode root = doc.DocumentElement;
            if (root == null) {
                throw new Exception ("Root node not found");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( doc.NameTable );
            man.AddNamespace( "x", root.NamespaceURI );

            List<TmdbMovie> movies = new List<TmdbMovie>();

            // The path is relative to the root, so only movie elements inside a movies child of
            // the document element are read.
            XmlNodeList xmlNodeList = root.SelectNodes ("x:movies/x:movie", man);
            foreach (XmlNode node in xmlNodeList)
            {
                // Failures are per movie: one bad element is skipped and the rest are still
                // returned, in document order.
                try{
                    var temp = ReadMovie (node);
                    if (temp != null && temp.IsValid ()) {
                        movies.Add (temp);
                    }
                } catch {}
            }

            return movies;
        }

        #endregion Conversion Methods

        #region Private Data

        private string _originalName = "";
        private string _name = "";
        private string _alternativeName = "";
        /// <summary>
        /// -1 rather than 0 so an unset Id also fails the positive-Id check.
        /// </summary>
        private int _id = -1;
        private List<string> _keywords = null;
        private List<TmdbCategory> _categories = null;
        private List<TmdbStudio> _studios = null;
        private List<TmdbSpokenLanguage> _spokenLanguages = null;
        private List<TmdbCountry> _countries = null;
        private List<TmdbImage> _images = null;
        private List<TmdbPerson> _cast = null;

        #endregion Private Data
    }
}
