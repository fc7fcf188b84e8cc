/*
 * Gives access to a movie database over settings held in one TmdbConnection and turns its XML
 * answers into simple objects. TmdbAPI reads the key, language and timeouts from its connection at
 * each call, passes them to the TmdbTool fetch methods and hands the results to
 * TmdbMovie.ReadMovies. TmdbConnection is a serializable settings object whose properties replace
 * empty or non-positive values with defaults. TmdbCategory, TmdbCountry and TmdbImage each parse a
 * list element into objects, silently skipping children that fail to parse or do not pass IsValid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Alvotor.Utilities.ConfigurationSerializer;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    public class TmdbAPI
    {
        #region Properties

        /// <summary>
        /// The getter recreates a default connection whenever the field is null, so assigning null,
        /// including through the one-argument constructor, never makes this property return null.
        /// </summary>
        public TmdbConnection TmdbConnection
        {
            get
            {
                if (_tmdbConnection == null)
                {
                    _tmdbConnection = new TmdbConnection();
                }
                return _tmdbConnection;
            }
            set { _tmdbConnection = value; }
        }
        private TmdbConnection _tmdbConnection = new TmdbConnection();

        #endregion


        #region Methods

        public TmdbAPI()
        {

        }

        public TmdbAPI(TmdbConnection tmdbConnection)
        {
            TmdbConnection = tmdbConnection;
        }

        /// <summary>
        /// Goes through the TmdbConnection setters, so an empty key or language and non-positive
        /// timeouts fall back to their defaults.
        /// </summary>
        public TmdbAPI(string apiKey, string language, int connectTimeout, int readTimeout)
        {
            TmdbConnection = new TmdbConnection(apiKey, language, connectTimeout, readTimeout);
        }

        /// <summary>
        /// Connection settings are read at call time, so changes made to TmdbConnection apply to
        /// the next search.
        /// </summary>
        public List<TmdbMovie> Search(string title)
        {
            return TmdbMovie.ReadMovies(
                TmdbTool.FetchMovieInformation_Search(
                    title,
                    TmdbConnection.ApiKey,
                    TmdbConnection.Language,
                    TmdbConnection.ConnectTimeout,
                    TmdbConnection.ReadTimeout
                )
            );
        }

        /// <summary>
        /// Returns the first movie parsed from the answer, or null when nothing was parsed.
        /// </summary>
        public TmdbMovie GetInfo(int id)
        {
            List<TmdbMovie> tmdbMovies = TmdbMovie.ReadMovies(
                TmdbTool.FetchMovieInformation_ByID(
                    id,
                    TmdbConnection.ApiKey,
                    TmdbConnection.Language,
                    TmdbConnection.ConnectTimeout,
                    TmdbConnection.ReadTimeout
                )
            );
            if (tmdbMovies != null && tmdbMovies.Count > 0)
            {
                return tmdbMovies[0];
            }
            return null;
        }

        public MemoryStream GetJpeg(string url)
        {
            // Only the two timeouts are passed here; the key and language are not used for image
            // downloads.
            return TmdbTool.FetchArt_AsJPeg(url, TmdbConnection.ConnectTimeout, TmdbConnection.ReadTimeout);
        }

        #endregion

    }

    public class TmdbCategory
    {
        #region Properties

        public int Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// A category needs a positive Id and a non-empty Url; Type and Name may be missing.
        /// </summary>
        public bool IsValid()
        {
            if (Id <= 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Url))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the id, type, name and url attributes, leaving any absent one unset. The element
        /// name is compared exactly and case-sensitively with Name, which includes a prefix, so a
        /// prefixed element is rejected.
        /// </summary>
        private static TmdbCategory ReadCategory(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("category"))
            {
                throw new Exception("Root tag (category) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            TmdbCategory categoryInfo = new TmdbCategory();
            XmlAttribute xmlAttribute = xmlNode.Attributes["id"];
            if (xmlAttribute != null)
            {
                try
                {
                    // A non-numeric id is ignored, leaving Id at 0 so IsValid later drops the
                    // category.
                    categoryInfo.Id = Int32.Parse(xmlAttribute.Value);
                }
                catch
                {
                }
            }
            xmlAttribute = xmlNode.Attributes["type"];
            if (xmlAttribute != null)
            {
                categoryInfo.Type = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["name"];
            if (xmlAttribute != null)
            {
                categoryInfo.Name = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["url"];
            if (xmlAttribute != null)
            {
                categoryInfo.Url = xmlAttribute.Value;
            }
            return categoryInfo;
        }

        /// <summary>
        /// Returns only valid categories and an empty list when none are found; it throws only for
        /// a null node or a wrong element name.
        /// </summary>
        public static List<TmdbCategory> ReadCategories(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("categories"))
            {
                throw new Exception("Root tag (categories) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            // XPath 1.0 names without a prefix match only elements with no namespace, so the
            // parent's namespace URI, which may be a default namespace, is bound to "x" for the
            // child query.
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            List<TmdbCategory> categoryInfoList = new List<TmdbCategory>();
            foreach (XmlNode childNode in xmlNode.SelectNodes("x:category", xmlNSManager))
            {
                // An exception from one child is swallowed so that a single malformed category
                // does not discard the rest.
                try
                {
                    TmdbCategory catInfo = ReadCategory(childNode);
                    if (catInfo != null && catInfo.IsValid())
                    {
                        categoryInfoList.Add(catInfo);
                    }
                }
                catch
                {
                }
            }
            return categoryInfoList;
        }

        #endregion

    }

    /// <summary>
    /// Serialized through both DataContract and RobustConfiguration, with each of the four settings
    /// marked as a member of both.
    /// </summary>
    [DataContract(Name = "TmdbConnection", Namespace = "http://www.mediatools.example/2011")]
    [RobustConfigurationContract(Name = "TmdbConnection", Namespace = "http://www.mediatools.example/2011")]
    public class TmdbConnection
    {
        #region Properties

        [DataMember]
        [RobustConfigurationMember]
        public string ApiKey
        {
            get { return _apiKey; }
            // Null or empty values are replaced by the built-in key, so ApiKey never reads as null
            // or empty after a set.
            set
            {
                _apiKey = value;
                if (string.IsNullOrEmpty(_apiKey))
                {
                    //default key
                    _apiKey = @"YOUR_TMDB_API_KEY";
                }
            }
        }
        private string _apiKey = @"YOUR_TMDB_API_KEY";

        [DataMember]
        [RobustConfigurationMember]
        public string Language
        {
            // The default is applied in the getter rather than the setter, so a null or empty
            // value set earlier, or a field left unset by a deserializer that skips initializers,
            // still reads as "en-US" and is written back.
            get
            {
                if (string.IsNullOrEmpty(_language))
                {
                    _language = @"en-US";
                }
                return _language;
            }
            set { _language = value; }
        }
        private string _language = @"en-US";
        
        [DataMember]
        [RobustConfigurationMember]
        public int ConnectTimeout
        {
            get { return _connectTimeout; }
            // Zero or negative values become 1000 * 60 = 60000 ms, one minute.
            set
            {
                _connectTimeout = value;
                if (_connectTimeout <= 0)
                {
                    //expressed in milliseconds, timeout for reading a server response
                    _connectTimeout = 1000 * 60;
                }
            }
        }
        private int _connectTimeout = 1000 * 60;

        [DataMember]
        [RobustConfigurationMember]
        public int ReadTimeout
        {
            get { return _readTimeout; }
            // Zero or negative values become 1000 * 60 * 5 = 300000 ms, five minutes.
            set
            {
                _readTimeout = value;
                if (_readTimeout <= 0)
                {
                    //expressed in milliseconds, timeout for reading from the server
                    _readTimeout = 1000 * 60 * 5;
                }
            }
        }
        private int _readTimeout = 1000 * 60 * 5;

        #endregion


        #region Methods

        public TmdbConnection()
        {

        }

        /// <summary>
        /// Assigning through the properties applies every fallback: new TmdbConnection(null, "", 0,
        /// -1) ends with the default key, "en-US", 60000 and 300000.
        /// </summary>
        public TmdbConnection(string apiKey, string language, int connectTimeout, int readTimeout)
        {
            ApiKey = apiKey;
            Language = language;
            ConnectTimeout = connectTimeout;
            ReadTimeout = readTimeout;
        }

        #endregion
    }

    public class TmdbCountry
    {
        #region Properties

        public string Code { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// A country needs both Code and Name; Url is optional.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Code))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same attribute-reading scheme as ReadCategory for the code, name and url attributes,
        /// with absent attributes left null.
        /// </summary>
        private static TmdbCountry ReadCountry(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("country"))
            {
                throw new Exception("Root tag (country) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            TmdbCountry countryInfo = new TmdbCountry();
            XmlAttribute xmlAttribute = xmlNode.Attributes["code"];
            if (xmlAttribute != null)
            {
                countryInfo.Code = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["name"];
            if (xmlAttribute != null)
            {
                countryInfo.Name = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["url"];
            if (xmlAttribute != null)
            {
                countryInfo.Url = xmlAttribute.Value;
            }
            return countryInfo;
        }

        /// <summary>
        /// Returns valid countries only, using the "x" prefix bound to the parent's namespace for
        /// the child query and swallowing errors from single children.
        /// </summary>
        public static List<TmdbCountry> ReadCountries(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("countries"))
            {
                throw new Exception("Root tag (countries) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            List<TmdbCountry> countryInfoList = new List<TmdbCountry>();
            foreach (XmlNode childNode in xmlNode.SelectNodes("x:country", xmlNSManager))
            {
                try
                {
                    TmdbCountry countryInfo = ReadCountry(childNode);
                    if (countryInfo != null && countryInfo.IsValid())
                    {
                        countryInfoList.Add(countryInfo);
                    }
                }
                catch
                {
                }
            }
            return countryInfoList;
        }

        #endregion

    }

    public class TmdbImage
    {
        #region Properties

        public string Id { get; set; }
        public string Type { get; set; }
        public string Size { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Height times Width, for example 1920 * 1080 = 2073600; it is 0 when either dimension was
        /// missing or failed to parse.
        /// </summary>
        public int PixelCount
        {
            get
            {
                return Height * Width;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Dimensions are optional, so an image with an Id and a Url but no height or width is
        /// still kept.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Url))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A height or width that does not parse is left at 0 instead of failing the whole image.
        /// </summary>
        private static TmdbImage ReadImage(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("image"))
            {
                throw new Exception("Root tag (image) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            TmdbImage imageInfo = new TmdbImage();
            XmlAttribute xmlAttribute = xmlNode.Attributes["id"];
            if (xmlAttribute != null)
            {
                imageInfo.Id = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["type"];
            if (xmlAttribute != null)
            {
                imageInfo.Type = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["size"];
            if (xmlAttribute != null)
            {
                imageInfo.Size = xmlAttribute.Value;
            }
            xmlAttribute = xmlNode.Attributes["height"];
            if (xmlAttribute != null)
            {
                try
                {
                    imageInfo.Height = Int32.Parse(xmlAttribute.Value);
                }
                catch
                {
                }
            }
            xmlAttribute = xmlNode.Attributes["width"];
            if (xmlAttribute != null)
            {
                try
                {
                    imageInfo.Width = Int32.Parse(xmlAttribute.Value);
                }
                catch
                {
                }
            }
            xmlAttribute = xmlNode.Attributes["url"];
            if (xmlAttribute != null)
            {
                imageInfo.Url = xmlAttribute.Value;
            }
            return imageInfo;
        }

        /// <summary>
        /// Collects images from three places in this order: direct image children, images inside
        /// each backdrop element and images inside each poster element. Only valid images are kept,
        /// and an empty list is returned when none are found.
        /// </summary>
        public static List<TmdbImage> ReadImages(XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException("xmlNode");
            }
            if (!xmlNode.Name.Equals("images"))
            {
                throw new Exception("Root tag (images) missing");
            }
            XmlNamespaceManager xmlNSManager = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
            xmlNSManager.AddNamespace("x", xmlNode.NamespaceURI);
            List<TmdbImage> imageInfoList = new List<TmdbImage>();
            foreach (XmlNode childNode in xmlNode.SelectNodes("x:image", xmlNSManager))
            {
                try
                {
                    TmdbImage imageInfo = ReadImage(childNode);
                    if (imageInfo != null && imageInfo.IsValid())
                    {
                        imageInfoList.Add(imageInfo);
                    }
                }
                catch
                {
                }
            }
            // A backdrop without an id attribute is skipped with all its images.
            XmlNodeList backdropNodeList = xmlNode.SelectNodes("x:backdrop", xmlNSManager);
            foreach (XmlNode backdropNode in backdropNodeList)
            {
                XmlAttribute xmlAttribute = backdropNode.Attributes["id"];
                if (xmlAttribute != null)
                {
                    foreach (XmlNode childNode in backdropNode.SelectNodes("x:image", xmlNSManager))
                    {
                        try
                        {
                            TmdbImage imageInfo = ReadImage(childNode);
                            // Each nested image takes its parent's id, so every size of one
                            // backdrop shares an Id; Type is forced to "backdrop" whatever the
                            // image element said.
                            imageInfo.Id = xmlAttribute.Value;
                            imageInfo.Type = "backdrop";
                            if (imageInfo != null && imageInfo.IsValid())
                            {
                                imageInfoList.Add(imageInfo);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            XmlNodeList posterNodeList = xmlNode.SelectNodes("x:poster", xmlNSManager);
            foreach (XmlNode posterNode in posterNodeList)
            {
                XmlAttribute xmlAttribute = posterNode.Attributes["id"];
                if (xmlAttribute != null)
                {
                    foreach (XmlNode childNode in posterNode.SelectNodes("x:image", xmlNSManager))
                    {
                        try
                        {
                            TmdbImage imageInfo = ReadImage(childNode);
                            // Same as for backdrops: the poster's id replaces the image id and
                            // Type is set to "poster".
                            imageInfo.Id = xmlAttribute.Value;
                            imageInfo.Type = "poster";
                            if (imageInfo != null && imageInfo.IsValid())
                            {
                                imageInfoList.Add(imageInfo);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // The list is not sorted or deduplicated; callers choosing a size can compare
            // PixelCount.
            return imageInfoList;
        }

        #endregion

    }


}
