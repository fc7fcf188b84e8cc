/*
 * Tests that settings objects survive a save and load through the two file configuration tools and
 * the serializer behind the robust one. The first test runs one file through two saves, a load
 * while another reader holds it open, and deletions that make the loader fall back to the ".old"
 * copy and then fail. The robust tests round-trip a contract class with scalar, nullable, enum,
 * colour, collection and nested members. They then pass hand-written XML straight to the
 * serializer to check defaults for absent elements and the rejection of foreign classes, roots and
 * namespaces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Alvotor.Utilities.Config;
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.MediaIDServices.TheMovieDB;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    /// <summary>
    /// The contract's Name and Namespace must match the XML root element, as the rejection test
    /// checks for both.
    /// </summary>
    [RobustConfigurationContract(Name = "Settings", Namespace = "urn:test")]
    public class RobustSettings
    {
        /// <summary>
        /// The help text is expected in the saved file as a Note attribute, which is checked after
        /// the round trip.
        /// </summary>
        [RobustConfigurationMember(HelpText = "Turns it on")] public bool Enabled;
        [RobustConfigurationMember] public int Count;
        [RobustConfigurationMember] public int? Limit;
        /// <summary>
        /// A DefaultValue fills the member when its element is absent, so a document without Name
        /// loads with Name equal to "none".
        /// </summary>
        [RobustConfigurationMember(DefaultValue = "none")] public string Name;
        [RobustConfigurationMember] public DayOfWeek Day;
        [RobustConfigurationMember] public DateTime When;
        [RobustConfigurationMember] public Color Colour;
        [RobustConfigurationMember] public Guid Id;
        /// <summary>
        /// With its element absent this list is expected back empty, not null, while Scores, which
        /// has no DefaultValue, stays null.
        /// </summary>
        [RobustConfigurationMember(DefaultValue = "New")] public List<string> Tags;
        [RobustConfigurationMember] public Dictionary<string, int> Scores;
        [RobustConfigurationMember] public int[] Numbers;
        [RobustConfigurationMember] public RobustChild Child;
    }

    [RobustConfigurationContract(Name = "Child", Namespace = "urn:test")]
    public class RobustChild
    {
        [RobustConfigurationMember] public string Value;
    }

    public class NotAContract
    {
    }

    public class ConfigurationTests
    {
        [Fact]
        public void ConfigurationToolSavesLoadsAndFallsBackToTheBackup()
        {
            // The same FileInfo is used throughout, as a program keeps it.
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "sub", "tmdb.xml"));
            // The "sub" folder does not exist yet, so this save must create it.
            ConfigurationTool<TmdbConnection>.SaveToFile(file, new TmdbConnection("first", "fr-FR", 1000, 2000));

            TmdbConnection loaded;
            // File.OpenRead shares the file for reading only, so LoadFromFile must open it without
            // asking for write access.
            using (File.OpenRead(file.FullName))
            {
                // Another reader holds the file open, sharing it for reading only.
                loaded = ConfigurationTool<TmdbConnection>.LoadFromFile(file);
            }
            Assert.Equal("first", loaded.ApiKey);
            Assert.Equal("fr-FR", loaded.Language);
            Assert.Equal(1000, loaded.ConnectTimeout);
            Assert.Equal(2000, loaded.ReadTimeout);

            // This second save is expected to keep the first file's contents as the ".old" backup.
            ConfigurationTool<TmdbConnection>.SaveToFile(file, new TmdbConnection("second", "de-DE", 3000, 4000));
            Assert.Equal("second", ConfigurationTool<TmdbConnection>.LoadFromFile(file).ApiKey);

            // With the main file gone, the loader is expected to fall back to the backup, which
            // still holds "first".
            file.Delete();
            Assert.Equal("first", ConfigurationTool<TmdbConnection>.LoadFromFile(file).ApiKey);

            // Once neither file exists, loading is expected to throw ArgumentException rather than
            // return defaults.
            File.Delete(file.FullName + ".old");
            Assert.Throws<ArgumentException>(() => ConfigurationTool<TmdbConnection>.LoadFromFile(file));
        }

        [Fact]
        public void RobustConfigurationRoundTripsEveryKindOfMember()
        {
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "settings.xml"));
            var settings = new RobustSettings
            {
                Enabled = true,
                Count = 42,
                Limit = 5,
                Name = "main",
                Day = DayOfWeek.Friday,
                When = new DateTime(2011, 5, 6, 7, 8, 9),
                Colour = Color.FromArgb(128, 10, 20, 30),
                Id = Guid.NewGuid(),
                Tags = new List<string> { "a", "b" },
                Scores = new Dictionary<string, int> { { "x", 1 }, { "y", 2 } },
                Numbers = new[] { 3, 4, 5 },
                Child = new RobustChild { Value = "inner" }
            };

            RobustConfigurationTool<RobustSettings>.SaveToFile(file, settings);
            var loaded = RobustConfigurationTool<RobustSettings>.LoadFromFile(file);

            Assert.True(loaded.Enabled);
            Assert.Equal(42, loaded.Count);
            Assert.Equal(5, loaded.Limit);
            Assert.Equal("main", loaded.Name);
            Assert.Equal(DayOfWeek.Friday, loaded.Day);
            Assert.Equal(settings.When, loaded.When);
            // Color.Equals also compares how a colour was made, not just its value, so the ARGB
            // integers are compared instead.
            Assert.Equal(settings.Colour.ToArgb(), loaded.Colour.ToArgb());
            Assert.Equal(settings.Id, loaded.Id);
            Assert.Equal(settings.Tags, loaded.Tags);
            Assert.Equal(settings.Scores, loaded.Scores);
            Assert.Equal(settings.Numbers, loaded.Numbers);
            Assert.Equal("inner", loaded.Child.Value);
            Assert.Contains("Note=\"Turns it on\"", File.ReadAllText(file.FullName));

            // Saving over an existing file must leave the previous copy beside it as the file name
            // plus ".old".
            RobustConfigurationTool<RobustSettings>.SaveToFile(file, new RobustSettings { Count = 7 });
            Assert.True(File.Exists(file.FullName + ".old"));
        }

        /// <summary>
        /// Parses an XML string in memory with a serializer built for the given type, without
        /// touching the disk.
        /// </summary>
        private static object Deserialize(Type type, string xml)
        {
            return new RobustConfigurationSerializer(type).Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void RobustConfigurationGivesDefaultsForMissingMembers()
        {
            // Only Count is present in the document, so every other member shows what the
            // serializer gives a missing element.
            var loaded = (RobustSettings)Deserialize(typeof(RobustSettings), "<Settings xmlns=\"urn:test\"><Count>3</Count></Settings>");

            Assert.Equal(3, loaded.Count);
            Assert.Equal("none", loaded.Name);
            Assert.Empty(loaded.Tags);
            Assert.Null(loaded.Scores);
        }

        [Fact]
        public void RobustConfigurationRejectsWrongClassesAndDocuments()
        {
            // NotAContract has no contract attribute, so even serializing it must throw.
            Assert.Throws<RobustConfigurationException>(() => new RobustConfigurationSerializer(typeof(NotAContract)).Serialize(new MemoryStream(), new NotAContract()));
            // The root element name differs from the contract's "Settings".
            Assert.Throws<RobustConfigurationException>(() => Deserialize(typeof(RobustSettings), "<Other xmlns=\"urn:test\" />"));
            // The root name matches here, but the namespace "urn:other" does not match "urn:test".
            Assert.Throws<RobustConfigurationException>(() => Deserialize(typeof(RobustSettings), "<Settings xmlns=\"urn:other\" />"));
        }
    }
}
