/*
 * Fetches movie data and artwork from TheMovieDB over HTTP. Each FetchMovieInformation_ method
 * fills a three-item list with the key, the query value and the language, falling back to defaults
 * for a missing key or language. It then calls FetchInformation, which formats the list into a URL
 * path, sends the request configured by PrepRequest, and loads the reply as an XmlDocument. The
 * FetchArt_ methods download an image URL into memory and return it as a stream, a GDI+ Image or
 * JPEG bytes.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    public static class TmdbTool
    {
        private static string TMDB_API_KEY = "YOUR_TMDB_API_KEY";


        #region FetchInformation
        #region private methods
        /// <summary>
        /// Example: "AC/DC" becomes "AC-DC", because '/' is an invalid file-name character, and a
        /// space then becomes "%20".
        /// </summary>
        private static string Escape(string s)
        {
            // Replaces characters that are invalid in file names with "-", then percent-encodes
            // the rest for the URL, so a "#" or "%" stays part of the value.
            return Uri.EscapeDataString(Regex.Replace(s, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", "-"));
        }
        /// <summary>
        /// Applies the shared header and timeout settings to a request and returns the same object,
        /// or null when given null.
        /// </summary>
        private static HttpWebRequest PrepRequest(HttpWebRequest request, int connectTimeout, int readTimeout)
        {
            if (request == null)
            {
                return null;
            }

            request.Accept = "*/*";
            request.Connection = "Keep Alive";
            request.UserAgent = "Windows-Media-Player/10.00.00.3646";
            request.AllowAutoRedirect = true;

            // Zero or a negative value selects the default timeout of 60000 ms, which is one
            // minute.
            if (connectTimeout <= 0) {
                request.Timeout = 60000;
            } else {
                request.Timeout = connectTimeout;
            }

            // Zero or a negative value selects the default of 300000 ms, which is five minutes,
            // for reads and writes on the response stream.
            if (readTimeout <= 0) {
                request.ReadWriteTimeout = 300000;
            } else {
                request.ReadWriteTimeout = readTimeout;
            }

            return request;
        }

        /// <summary>
        /// Returns null for an empty url template but throws for a null parameter list. Any HTTP or
        /// XML error propagates to the caller.
        /// </summary>
        private static XmlDocument FetchInformation(string url, List<string> urlParameters, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty (url)) {
                return null;
            }

            if (urlParameters == null) {
                throw new ArgumentNullException ("urlParameters");
            }

            const string API_Base_URL = "http://api.themoviedb.org/2.1/";

            HttpWebResponse response;
            Contract.Assume (urlParameters != null);
            var baseURL = API_Base_URL + string.Format (url, urlParameters.ToArray ());
            var request = WebRequest.Create (baseURL);
            var httpRequest = PrepRequest ((HttpWebRequest)request, connectTimeout, readTimeout);
            response = (HttpWebResponse)httpRequest.GetResponse ();

            var doc = new XmlDocument ();
            // With no resolver, no external DTD or entity is fetched while the reply is loaded.
            doc.XmlResolver = null;
            // The response is closed once read, or when the reply is not valid XML, which frees
            // its connection for the next request; network errors propagate to the caller as
            // WebException.
            using (response) {
                doc.Load (response.GetResponseStream ());
            }

            return doc;
        }
        #endregion

        /// <summary>
        /// Looks up a movie by the given id string, which is escaped for the path. Empty key and
        /// language fall back to TMDB_API_KEY and "en-US".
        /// </summary>
        public static XmlDocument FetchMovieInformation_ByMSID(string microsoftId, string apiKey, string language, int connectTimeout, int readTimeout)
        {
            Contract.EndContractBlock();
            if (string.IsNullOrEmpty(microsoftId)) {
                throw new ArgumentNullException ("microsoftId");
            }

            if (string.IsNullOrEmpty(apiKey)) {
                apiKey = TMDB_API_KEY;
            }
            if (string.IsNullOrEmpty (language)) {
                language = "en-US";
            }

            // The order matters: index 0 is the key, index 1 the query value and index 2 the
            // language, matching the {0}, {1} and {2} placeholders.
            var list = new List<string>();
            list.Add(apiKey);
            list.Add(Escape(microsoftId));
            list.Add(language);

            return FetchInformation ("Media.getInfo/{2}/xml/{0}/{1}", list, connectTimeout, readTimeout);
        }
        /// <summary>
        /// Searches by title. The title is passed through Escape, so characters invalid in file
        /// names become "-" before percent-encoding.
        /// </summary>
        public static XmlDocument FetchMovieInformation_Search(string title, string apiKey, string language, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(title)) {
                throw new ArgumentNullException ("title");
            }
            Contract.EndContractBlock();
            var list = new List<string> { apiKey, Escape(title), language };

            if (string.IsNullOrEmpty(apiKey)) {
                list [0] = TMDB_API_KEY;
            }
            if (string.IsNullOrEmpty(list [2])) {
                list [2] = "en-US";
            }

            return FetchInformation("Movie.search/{2}/xml/{0}/{1}", list, connectTimeout, readTimeout);
        }
        /// <summary>
        /// Fetches one movie by its numeric TheMovieDB id; an id of zero or less throws before any
        /// request is made.
        /// </summary>
        public static XmlDocument FetchMovieInformation_ByID(int id, string apiKey, string language, int connectTimeout, int readTimeout)
        {
            Contract.EndContractBlock();

            if (id <= 0) {
                throw new ArgumentNullException ("id");
            }

            var list = new List<string> { apiKey, id.ToString(), language };
            if (string.IsNullOrEmpty(apiKey)) {
                list [0] = TMDB_API_KEY;
            }
            if (string.IsNullOrEmpty(list[2])) {
                list [2] = "en-US";
            }

            return FetchInformation ("Movie.getInfo/{2}/xml/{0}/{1}", list, connectTimeout, readTimeout);
        }
        public static XmlDocument FetchMovieInformation_ByIMDBID(string imdbId, string apiKey, string language, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(imdbId)) {
                throw new ArgumentNullException ("imdbId");
            }
            Contract.EndContractBlock();

            // The IMDb id goes into the path as given, without Escape.
            var list = new List<string> { apiKey, imdbId, language };

            if (string.IsNullOrEmpty(apiKey)) {
                list [0] = TMDB_API_KEY;
            }
            if (string.IsNullOrEmpty(list [2])) {
                list [2] = "en-US";
            }

            return FetchInformation("Movie.imdbLookup/{2}/xml/{0}/{1}", list, connectTimeout, readTimeout);
        }
        /// <summary>
        /// Requests the image list for a movie id, with the same defaults and id check as
        /// FetchMovieInformation_ByID.
        /// </summary>
        public static XmlDocument FetchMovieInformation_Images(int id, string apiKey, string language, int connectTimeout, int readTimeout)
        {
            Contract.EndContractBlock();
            if (id <= 0) {
                throw new ArgumentNullException ("id");
            }

            var list = new List<string> { apiKey, id .ToString(), language };
            if (string.IsNullOrEmpty(apiKey)) {
                list [0] = TMDB_API_KEY;
            }
            if (string.IsNullOrEmpty(list[2])) {
                list [2] = "en-US";
            }
            return FetchInformation ("Movie.getImages/{2}/xml/{0}/{1}", list, connectTimeout, readTimeout);
        }

        #endregion FetchInformation
        
        #region FetchArt
        /// <summary>
        /// Downloads the whole response body into a new MemoryStream that the caller owns and must
        /// dispose. It returns null for an empty URL, and HTTP failures propagate as exceptions.
        /// </summary>
        public static MemoryStream FetchArt_AsStream(string urlString, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(urlString))
            {
                return null;
            }
            Contract.EndContractBlock();
           
            var request = WebRequest.Create (urlString);
            var httpRequest = PrepRequest ((HttpWebRequest)request, connectTimeout, readTimeout);
            HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse ();  
            Stream responseStream = response.GetResponseStream();
            
            MemoryStream memStream = new MemoryStream();
            
            byte[] buff = new byte[32768];
            int bytesRead;
            using (response) {
                // Copies in 32 KiB blocks until Read returns 0, so the full body is in memory
                // before the response is closed.
                while ((bytesRead = responseStream.Read(buff, 0, buff.Length)) > 0) {
                    memStream.Write(buff, 0, bytesRead);
                }
            }
            // Rewinding lets the caller read from the first byte without seeking.
            memStream.Position = 0;
            return memStream;
        }

        public static Image FetchArt_AsImage(string urlString, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(urlString))
            {
                return null;
            }

            // GDI+ needs its source stream for the life of the Image, so the image reads from a
            // copy in memory and the response is closed.
            return Image.FromStream (FetchArt_AsStream (urlString, connectTimeout, readTimeout));
        }

        /// <summary>
        /// Returns the downloaded image as JPEG bytes, rewound to the start. A reply that already
        /// decodes as JPEG is returned unchanged; any other format is re-encoded by
        /// ImageTool.WriteJpeg.
        /// </summary>
        public static MemoryStream FetchArt_AsJPeg(string urlString, int connectTimeout, int readTimeout)
        {
            if (string.IsNullOrEmpty(urlString))
            {
                return null;
            }

            MemoryStream ms = FetchArt_AsStream(urlString, connectTimeout, readTimeout);
            using (Image img = Image.FromStream(ms))
            {
                // Decoding moves the stream position, so it is reset here before the original
                // bytes may be returned as they are.
                ms.Position = 0;

                if (img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                {
                    return ms;
                }

                MemoryStream converted = new MemoryStream();
                ImageTool.WriteJpeg(converted, img, 80);
                converted.Position = 0;
                // Only the re-encoded copy leaves this method, so the downloaded bytes are
                // released here; the decoded Image is disposed by the using block.
                ms.Dispose();
                return converted;
            }
        }
        #endregion FetchArt
   }
}
