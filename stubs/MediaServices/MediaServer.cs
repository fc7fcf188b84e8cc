// Stand-in for The Movie Database's XML API 2.1, Amazon's Product Advertising API and the Windows
// Media DVD service, which no longer answer. It is reached as an HTTP proxy on 127.0.0.1, so the
// library keeps its own host names, and it builds every reply from its catalogue folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MediaServices
{
    public class MediaServer : IDisposable
    {
        private static readonly XNamespace AmazonNamespace = "http://webservices.amazon.com/AWSECommerceService/2011-08-01";

        private readonly TcpListener _listener;
        private readonly string _catalogueFolder;
        private readonly string _secretKey;
        private readonly XElement _catalogue;

        private class Reply
        {
            public int Status = 200;
            public string ContentType = "text/xml";
            public byte[] Body = new byte[0];
        }

        /// <summary>
        /// Port 0 takes any free port; Port tells which once the server is started.
        /// </summary>
        public MediaServer(int port, string catalogueFolder, string secretKey)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _catalogueFolder = catalogueFolder;
            _secretKey = secretKey;
            _catalogue = XElement.Load(Path.Combine(catalogueFolder, "catalogue.xml"));
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Serve(client));
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = reader.ReadLine() ?? "";
                var host = "";
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                }

                // A proxy gets the absolute URL; a direct request names its host in a header.
                var parts = requestLine.Split(' ');
                Reply reply;
                if (parts.Length != 3 || parts[0] != "GET")
                {
                    reply = new Reply { Status = 405 };
                }
                else
                {
                    reply = Answer(parts[1].StartsWith("http://") ? new Uri(parts[1]) : new Uri("http://" + host + parts[1]));
                }

                var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\n"
                    + "Content-Type: " + reply.ContentType + "\r\nContent-Length: " + reply.Body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(reply.Body, 0, reply.Body.Length);
            }
        }

        private Reply Answer(Uri uri)
        {
            if (uri.Host == "api.themoviedb.org") return MovieDatabase(uri);
            if (uri.Host == "windowsmedia.com") return WindowsMedia(uri);
            if (uri.Host.StartsWith("ecs.amazonaws.")) return Amazon(uri);
            return CatalogueFile(uri);
        }

        private static Reply Xml(XElement root)
        {
            return new Reply { Body = Encoding.UTF8.GetBytes(root.ToString()) };
        }

        /// <summary>
        /// /2.1/{Method}/{language}/xml/{apiKey}/{argument}
        /// </summary>
        private Reply MovieDatabase(Uri uri)
        {
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length != 6 || segments[0] != "2.1" || segments[3] != "xml") return new Reply { Status = 404 };

            var method = segments[1];
            var argument = segments[5];
            var movies = _catalogue.Elements("movie");
            switch (method)
            {
                case "Movie.search":
                    var words = argument.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
                    movies = movies.Where(m => words.All(w => ((string)m.Element("name")).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
                    break;
                case "Movie.getInfo":
                case "Movie.getImages":
                    movies = movies.Where(m => (string)m.Attribute("id") == argument);
                    break;
                case "Movie.imdbLookup":
                    movies = movies.Where(m => (string)m.Attribute("imdb_id") == argument);
                    break;
                case "Media.getInfo":
                    movies = movies.Where(m => (string)m.Attribute("media_id") == argument);
                    break;
                default:
                    return new Reply { Status = 404 };
            }

            return Xml(new XElement("OpenSearchDescription",
                new XElement("movies", movies.Select(m => new XElement("movie",
                    new XElement("id", (string)m.Attribute("id")),
                    new XElement("imdb_id", (string)m.Attribute("imdb_id")),
                    new XElement("language", segments[2].Split('-')[0]),
                    new XElement("url", "http://www.themoviedb.org/movie/" + (string)m.Attribute("id")),
                    method == "Movie.getImages" ? m.Elements().Where(e => e.Name == "name" || e.Name == "images") : m.Elements())))));
        }

        /// <summary>
        /// /redir/GetMDRDVD.asp?...&amp;DVDID=XXXXXXXX|YYYYYYYY
        /// </summary>
        private Reply WindowsMedia(Uri uri)
        {
            string id;
            Query(uri).TryGetValue("DVDID", out id);
            var disc = _catalogue.Elements("disc").FirstOrDefault(d => (string)d.Attribute("id") == id);
            if (uri.AbsolutePath != "/redir/GetMDRDVD.asp" || disc == null) return new Reply { Status = 404 };

            return Xml(new XElement("METADATA", new XElement("MDR-DVD", new XElement("version", "5.0"), disc.Elements())));
        }

        /// <summary>
        /// /onca/xml with a signed ItemSearch or ItemLookup.
        /// </summary>
        private Reply Amazon(Uri uri)
        {
            var query = Query(uri);
            string signature;
            if (!query.TryGetValue("Signature", out signature) || signature != Sign(uri.Host, query)) return new Reply { Status = 403 };

            IEnumerable<XElement> items = _catalogue.Elements("item");
            var operation = query.ContainsKey("Operation") ? query["Operation"] : "";
            if (operation == "ItemSearch")
            {
                var title = query.ContainsKey("Title") ? query["Title"] : "";
                var binding = query.ContainsKey("Keywords") ? query["Keywords"] : "";
                items = items.Where(i => ((string)i.Attribute("title")).IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0
                    && string.Equals((string)i.Attribute("binding"), binding, StringComparison.OrdinalIgnoreCase));
            }
            else if (operation == "ItemLookup")
            {
                items = items.Where(i => (string)i.Attribute("asin") == (query.ContainsKey("ItemId") ? query["ItemId"] : ""));
            }
            else
            {
                return new Reply { Status = 400 };
            }

            var ns = AmazonNamespace;
            return Xml(new XElement(ns + (operation + "Response"), new XElement(ns + "Items", items.Select(i => new XElement(ns + "Item",
                new XElement(ns + "ASIN", (string)i.Attribute("asin")),
                new XElement(ns + "ItemAttributes", new XElement(ns + "Title", (string)i.Attribute("title")), new XElement(ns + "Binding", (string)i.Attribute("binding"))),
                i.Attribute("image") == null ? null : new XElement(ns + "LargeImage", new XElement(ns + "URL", (string)i.Attribute("image"))))))));
        }

        /// <summary>
        /// HMAC-SHA256 with the secret key over "GET\n{host}\n/onca/xml\n{sorted, percent-encoded
        /// query}", in Base64.
        /// </summary>
        private string Sign(string host, Dictionary<string, string> query)
        {
            var canonical = string.Join("&", query.Where(p => p.Key != "Signature").OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => PercentEncode(p.Key) + "=" + PercentEncode(p.Value)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secretKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("GET\n" + host + "\n/onca/xml\n" + canonical)));
            }
        }

        private static string PercentEncode(string value)
        {
            var encoded = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value))
            {
                if (char.IsLetterOrDigit((char)b) && b < 128 || "-_.~".IndexOf((char)b) >= 0) encoded.Append((char)b);
                else encoded.Append('%').Append(b.ToString("X2"));
            }
            return encoded.ToString();
        }

        private static Dictionary<string, string> Query(Uri uri)
        {
            var query = new Dictionary<string, string>();
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            return query;
        }

        /// <summary>
        /// Cover and poster art: the catalogue file kept under files/{host}/{path}.
        /// </summary>
        private Reply CatalogueFile(Uri uri)
        {
            var file = Path.Combine(_catalogueFolder, "files", uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (!File.Exists(file)) return new Reply { Status = 404 };

            var extension = Path.GetExtension(file).ToLowerInvariant();
            return new Reply
            {
                ContentType = extension == ".png" ? "image/png" : extension == ".jpg" ? "image/jpeg" : "application/octet-stream",
                Body = File.ReadAllBytes(file)
            };
        }
    }
}
