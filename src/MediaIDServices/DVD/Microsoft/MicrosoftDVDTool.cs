/*
 * Builds and sends the HTTP requests for a disc record and its cover art, and parses the record
 * reply into a MicrosoftDVDDisc. FetchDisc chains the steps: CreateURL turns a 16-character disc
 * ID into the query URL, FetchXML downloads and loads the reply, and ReadDisc checks the METADATA
 * root and passes its first child to MicrosoftDVDDisc.Read. FetchArt is a separate call that takes
 * the disc's ArtLocation as a path under the art host. Each request goes through PrepRequest for
 * its headers and timeouts, and the methods share no state.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Web;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.DVD.Microsoft
{
    /// <summary>
    /// A tool to talk with Microsoft's DVD servers.
    /// </summary>
    public class MicrosoftDVDTool
    {
        private const string MICROSOFT_SERVER_XML = "windowsmedia.com";
        private const string MICROSOFT_SERVER_ART = "services.windowsmedia.com";

        /// <summary>
        /// Any length other than 16 yields null; a 16-character ID becomes two SafeSubstring
        /// pieces, starting at index 0 and index 8, joined by '|'.
        /// </summary>
        private static string PrepDiscID(string discID)
        {
            if (string.IsNullOrEmpty(discID))
            {
                return null;
            }

            if (discID.Length != 16)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(discID.SafeSubstring(0, 8, ""));
            sb.Append("|");
            sb.Append(discID.SafeSubstring(8, 16, ""));

            return sb.ToString();
        }

        private static HttpWebRequest PrepRequest(HttpWebRequest request,
                                                  int connectTimeout,
                                                  int readTimeout)
        {
            if (request == null)
            {
                return null;
            }

            request.Accept = "*/*";
            request.Connection = "Keep Alive";
            request.UserAgent = "Windows-Media-Player/10.00.00.3646";
            request.AllowAutoRedirect = true;

            // Zero or negative timeouts, which the agent passes when its properties were never
            // set, fall back to 60000 ms; for example ConnectTimeout 0 becomes Timeout 60000,
            // while 5000 is used as is.
            if (connectTimeout <= 0)
            {
                request.Timeout = 60000;
            }
            else
            {
                request.Timeout = connectTimeout;
            }
            
            // ReadWriteTimeout bounds each read or write on the response stream, separately from
            // Timeout, which covers GetResponse.
            if (readTimeout <= 0)
            {
                request.ReadWriteTimeout = 60000;
            }
            else
            {
                request.ReadWriteTimeout = readTimeout;
            }

            return request;
        }

        private static string CreateURL(string discID)
        {
            if (string.IsNullOrEmpty(discID))
            {
                return null;
            }

            // Repeats PrepDiscID's length rule, so the DVDID value appended below is never null;
            // an ID of the wrong length makes this method return null instead.
            if (discID.Length != 16)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("http://");
            sb.Append(MICROSOFT_SERVER_XML);
            sb.Append("/redir/GetMDRDVD.asp?");
            sb.Append("locale=409&geoid=f4&version=10.0.0.3646&userlocale=409");
            sb.Append("&DVDID=");
            sb.Append(PrepDiscID(discID));

            return sb.ToString();
        }

        /// <summary>
        /// Fetches the XML.
        /// </summary>
        /// <param name="discID">The disc ID.</param>
        /// <param name="connectTimeout">The connect timeout.</param>
        /// <param name="readTimeout">The read timeout.</param>
        /// <returns></returns>
        public static XmlDocument FetchXML(string discID,
                                           int connectTimeout,
                                           int readTimeout)
        {
            // A null URL, from an empty or wrong-length ID, returns null without any network call,
            // and ReadDisc then throws ArgumentNullException for it.
            string url = CreateURL(discID);
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request = PrepRequest(request,
                                  connectTimeout,
                                  readTimeout);

            // GetResponse throws WebException for HTTP error statuses and timeouts; nothing here
            // catches it, so it reaches the caller.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading doesn't fetch any external DTD or entity that the reply
            // refers to.
            doc.XmlResolver = null;
            // Closing the response, also when the reply is not valid XML, frees its connection
            // for the next request.
            using (response)
            {
                doc.Load(response.GetResponseStream());
            }

            return doc;
        }

        /// <summary>
        /// Fetches the specified art.
        /// </summary>
        /// <param name="partialURL">The partial URL.</param>
        /// <param name="connectTimeout">The connect timeout.</param>
        /// <param name="readTimeout">The read timeout.</param>
        /// <returns></returns>
        public static Image FetchArt(string partialURL,
                                     int connectTimeout,
                                     int readTimeout)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("http://");
            sb.Append(MICROSOFT_SERVER_ART);
            sb.Append("/dvdcover/");
            // partialURL is appended without escaping, so ArtLocation is used exactly as written.
            sb.Append(partialURL);
            sb.Append("?");
            sb.Append("locale=409&geoid=f4&version=10.0.0.3646&userlocale=409");

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(sb.ToString());
            request = PrepRequest(request,
                                  connectTimeout,
                                  readTimeout);

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = new MemoryStream();
            using (response)
            {
                response.GetResponseStream().CopyTo(stream);
            }
            stream.Position = 0;

            // GDI+ requires the stream to stay open for the image's lifetime, so the image reads
            // from a copy in memory and the response is closed.
            return Image.FromStream(stream);
        }

        /// <summary>
        /// Reads the DVD definition.
        /// </summary>
        /// <param name="doc">The document.</param>
        public static MicrosoftDVDDisc ReadDisc(XmlDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            XmlElement root = doc.DocumentElement;
            // DocumentElement is the root element, and its name must be exactly METADATA.
            if (!root.Name.Equals("METADATA"))
            {
                throw new Exception("Root tag (METADATA) missing");
            }

            // The disc record must be the first child node of METADATA; any other first node, or
            // none, makes MicrosoftDVDDisc.Read throw.
            return MicrosoftDVDDisc.Read(root.FirstChild);
        }

        /// <summary>
        /// Fetches a single disc definition.
        /// </summary>
        /// <param name="discID">The disc ID.</param>
        /// <param name="connectTimeout">The connect timeout.</param>
        /// <param name="readTimeout">The read timeout.</param>
        /// <returns></returns>
        public static MicrosoftDVDDisc FetchDisc(string discID,
                                                 int connectTimeout = 0,
                                                 int readTimeout = 0)
        {
            // Any failure along the chain surfaces as an exception; the agent swallows these and
            // reports a null disc.
            return ReadDisc(FetchXML(discID,
                                     connectTimeout,
                                     readTimeout));
        }
    }
}
