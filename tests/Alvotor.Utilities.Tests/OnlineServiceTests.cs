/*
 * Runs the online metadata clients against a local MediaServer that serves a catalogue folder,
 * with every web request sent through it as a proxy. The fixture is shared through an xUnit
 * collection, so the server starts once before the first test of these classes and is disposed
 * after the last. The classes in that collection run one after another. The tests cover movie
 * search and details, art re-encoded as JPEG and lookups by other ids. They also cover DVD disc
 * data, an agent that reports its result through an event, and signed product searches the server
 * checks against the shared key.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Alvotor.Utilities.MediaIDServices.Amazon;
using Alvotor.Utilities.MediaIDServices.DVD.Microsoft;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;
using MediaServices;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    /// <summary>
    /// Starts the stand-in for the online services on a free local port and makes it the proxy
    /// for every web request, so nothing leaves the machine.
    /// </summary>
    public class MediaServerFixture : IDisposable
    {
        /// <summary>
        /// The server checks request signatures with this key, and AmazonTests passes the same one
        /// so its requests are accepted.
        /// </summary>
        public const string SecretKey = "stand-in secret";

        private readonly MediaServer _server;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the proxy that was in
        /// effect before the fixture replaced it.
        /// </summary>
        private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;

        public MediaServerFixture()
        {
            // The catalogue is read from the Catalogue folder beside the test assembly.
            _server = new MediaServer(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalogue"), SecretKey);
            _server.Start();
            // The clients keep their usual host names, as in the image addresses below, and the
            // proxy sends those requests to the local server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + _server.Port);
        }

        public void Dispose()
        {
            // Teardown runs in reverse order: the old proxy is restored first, then the server is
            // disposed.
            WebRequest.DefaultWebProxy = _previousProxy;
            _server.Dispose();
        }
    }

    [CollectionDefinition("Media services")]
    public class MediaServicesCollection : ICollectionFixture<MediaServerFixture>
    {
    }

    [Collection("Media services")]
    public class TheMovieDBTests
    {
        [Fact]
        public void SearchAndInformation()
        {
            var api = new TmdbAPI();
            var found = api.Search("alien");
            // Results keep the order the server returns them in.
            Assert.Equal(new[] { 348, 679 }, found.Select(m => m.Id));
            Assert.Equal(new[] { "Alien", "Aliens" }, found.Select(m => m.Name));

            var movie = api.GetInfo(348);
            Assert.Equal("tt0078748", movie.ImdbId);
            Assert.Equal(new[] { "Sigourney Weaver", "Tom Skerritt" }, movie.Actors.Select(p => p.Name));
            Assert.Equal("Ridley Scott", movie.Directors.Single().Name);
            Assert.Equal(new[] { "Horror", "Science Fiction" }, movie.Genres.Select(c => c.Name));
            Assert.Equal("http://images.themoviedb.org/posters/alien.png", movie.Posters.Single().Url);
            Assert.Equal("b348", movie.Backdrops.Single().Id);

            // An unknown id gives null rather than an exception, while an empty search string
            // throws.
            Assert.Null(api.GetInfo(1));
            Assert.Throws<ArgumentNullException>(() => api.Search(""));
        }

        [Fact]
        public void ArtComesBackAsJpeg()
        {
            var api = new TmdbAPI();
            // GetJpeg re-encodes PNG art, so RawFormat is JPEG while the size stays 40 by 60, and
            // JPEG input also comes back as JPEG.
            using (var fromPng = Image.FromStream(api.GetJpeg("http://images.themoviedb.org/posters/alien.png")))
            {
                Assert.Equal(ImageFormat.Jpeg, fromPng.RawFormat);
                Assert.Equal(new Size(40, 60), fromPng.Size);
            }
            using (var fromJpeg = Image.FromStream(api.GetJpeg("http://services.windowsmedia.com/dvdcover/cov150/alien.jpg")))
            {
                Assert.Equal(ImageFormat.Jpeg, fromJpeg.RawFormat);
            }
            // Passing 0 and 0 leaves the image at its original size.
            using (var image = TmdbTool.FetchArt_AsImage("http://images.themoviedb.org/posters/alien.png", 0, 0))
            {
                Assert.Equal(new Size(40, 60), image.Size);
            }
        }

        [Fact]
        public void LookupsByOtherIds()
        {
            // These calls return raw responses that ReadMovies parses, and each lookup finds
            // exactly one movie.
            Assert.Equal("Aliens", TmdbMovie.ReadMovies(TmdbTool.FetchMovieInformation_ByIMDBID("tt0090605", null, null, 0, 0)).Single().Name);
            Assert.Equal(348, TmdbMovie.ReadMovies(TmdbTool.FetchMovieInformation_ByMSID("3D1C2B4A5E6F7081", null, "fr-FR", 0, 0)).Single().Id);

            var images = TmdbMovie.ReadMovies(TmdbTool.FetchMovieInformation_Images(348, "key", null, 0, 0)).Single();
            // The images call gives one poster and one backdrop in either order, so they are
            // sorted before comparing, and it gives no cast.
            Assert.Equal(new[] { "poster", "backdrop" }, images.Images.Select(i => i.Type).OrderByDescending(t => t));
            Assert.Empty(images.Cast);
        }
    }

    [Collection("Media services")]
    public class MicrosoftDVDTests
    {
        private const string DiscID = "3D1C2B4A5E6F7081";

        [Fact]
        public void DiscAndCoverAreFetched()
        {
            var disc = MicrosoftDVDTool.FetchDisc(DiscID);
            Assert.Equal("Alien", disc.Title);
            // These chapter positions come from the catalogue's data for this disc, in seconds.
            Assert.Equal(new[] { 0, 750 }, disc.Titles.Single().Chapters.Select(c => c.Position));

            using (var cover = MicrosoftDVDTool.FetchArt(disc.ArtLocation, 0, 0))
            {
                Assert.Equal(new Size(30, 42), cover.Size);
            }
        }

        [Fact]
        public void AgentReportsOnceForKnownAndUnknownDiscs()
        {
            var previousContext = SynchronizationContext.Current;
            // The test clears the current synchronization context so the agent runs without one,
            // and the previous context is restored in finally.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var results = new BlockingCollection<Tuple<MicrosoftDVDDisc, Image, Exception>>();
                var agent = new MicrosoftDVDAgent();
                agent.OnComplete += (sender, disc, image, cancelled, error) => results.Add(Tuple.Create(disc, image, error));

                agent.Fetch(DiscID);
                // A second Fetch while the first is still running throws, so only one result is
                // queued for that disc.
                Assert.Throws<Exception>(() => agent.Fetch(DiscID));
                Tuple<MicrosoftDVDDisc, Image, Exception> result;
                // TryTake waits up to 10000 ms for the handler to add a result.
                Assert.True(results.TryTake(out result, 10000));
                Assert.Equal("Alien", result.Item1.Title);
                Assert.Equal(30, result.Item2.Width);
                Assert.Null(result.Item3);

                agent.Fetch("0000000000000000");
                Assert.True(results.TryTake(out result, 10000));
                // An unknown disc reports a null disc, image and error, so "not found" is not
                // treated as an error.
                Assert.Null(result.Item1);
                Assert.Null(result.Item2);
                Assert.Null(result.Item3);
                // Nothing else is queued, so each accepted fetch reported exactly once.
                Assert.Empty(results);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }
    }

    [Collection("Media services")]
    public class AmazonTests
    {
        [Fact]
        public void DiscsAreSearchedLookedUpAndShown()
        {
            var api = new AmazonAPI("access id", MediaServerFixture.SecretKey, "tag-20", 0, 0);
            // With the flag false the search returns two items, and with it true the single result
            // is the anthology.
            Assert.Equal(new[] { "B00005JKZY", "B00005JLXH" }, api.Search("alien", false).Select(d => d.Asin));
            Assert.Equal("Alien Anthology", api.Search("alien", true).Single().Title);

            var disc = api.GetInfo("B00005JKZY");
            Assert.Equal("Alien", disc.Title);
            // Passing a data source queries that region, and here UK gives a different disc.
            Assert.Equal("The Matrix", api.GetInfo("B000P0J0AQ", AmazonDataSource.UK).Title);
            // An unknown item id gives null.
            Assert.Null(api.GetInfo("B0NOTHERE0"));

            using (var cover = Image.FromStream(api.GetJpeg(disc.ImageUrl)))
            {
                Assert.Equal(ImageFormat.Jpeg, cover.RawFormat);
            }
        }

        [Fact]
        public void AWrongSecretKeyIsRefused()
        {
            var api = new AmazonAPI("access id", "wrong secret", "tag-20", 0, 0);
            // With the wrong key the server answers 403, which surfaces as a WebException that
            // carries the response.
            var error = Assert.Throws<WebException>(() => api.Search("alien", false));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)error.Response).StatusCode);
        }

        [Fact]
        public void SourcesAreParsedFromNamesAndNumbers()
        {
            // Parse trims names and ignores their case. It falls back to US for an unknown name or
            // number, and 5 maps to CA.
            Assert.Equal(AmazonDataSource.UK, AmazonDataSourceHelper.Parse(" uk"));
            Assert.Equal(AmazonDataSource.US, AmazonDataSourceHelper.Parse("nowhere"));
            Assert.Equal(AmazonDataSource.CA, AmazonDataSourceHelper.Parse(5));
            Assert.Equal(AmazonDataSource.US, AmazonDataSourceHelper.Parse(42));
            // ToAddress gives a region's host name, and ToString gives its two-letter code.
            Assert.Equal("ecs.amazonaws.co.uk", AmazonDataSourceHelper.ToAddress(AmazonDataSource.UK));
            Assert.Equal("JP", AmazonDataSourceHelper.ToString(AmazonDataSource.JP));
        }
    }
}
