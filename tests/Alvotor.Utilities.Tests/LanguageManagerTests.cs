/*
 * Checks LanguageManager against two XML translation files, each holding an LCID and keyed
 * entries. Selecting a language makes Lookup return its entries and fall back to the key itself
 * for unknown keys. Selecting a missing file clears the selection. The second test restores the
 * flag and handlers it changes, because both tests use the same instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvotor.Utilities.Internationalization;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    /// <summary>
    /// LanguageManager is one per process, so every test here shares one translation folder.
    /// </summary>
    public class LanguageManagerTests
    {
        /// <summary>
        /// The static field is built once, so both tests pass the same folder to GetInstance.
        /// </summary>
        private static readonly DirectoryInfo Folder = CreateFolder();

        private static DirectoryInfo CreateFolder()
        {
            var folder = TestFolder.Create();
            File.WriteAllText(Path.Combine(folder.FullName, "fr.xml"), "<Language LCID=\"1036\"><Entry Key=\"Open\">Ouvrir</Entry></Language>");
            File.WriteAllText(Path.Combine(folder.FullName, "de.xml"), "<Language LCID=\"1031\"><Entry Key=\"Open\">Öffnen</Entry></Language>");
            return folder;
        }

        [Fact]
        public void SelectedLanguageTranslatesKeys()
        {
            var manager = LanguageManager.GetInstance(Folder);
            var languages = manager.GetAvailableLanguages();
            // Languages are found from the files in the folder. The LCIDs are sorted because the
            // listing order is not checked.
            Assert.Equal(new[] { 1031, 1036 }, languages.Select(l => l.LCID).OrderBy(l => l));

            manager.Select(languages.First(l => l.LCID == 1036));
            Assert.Equal("Ouvrir", manager.Lookup("Open"));
            // A key with no entry comes back unchanged.
            Assert.Equal("Close", manager.Lookup("Close"));
        }

        [Fact]
        public void SelectionRaisesEventsAndMissingFilesDeselect()
        {
            var manager = LanguageManager.GetInstance(Folder);
            var events = new List<string>();
            // Both handlers record a null language as "none", which is what a deselection passes.
            LanguageManager.PreviewSelectedDelegate preview = information => events.Add("preview " + (information == null ? "none" : information.LCID.ToString()));
            LanguageManager.SelectedDelegate selected = information => events.Add("selected " + (information == null ? "none" : information.LCID.ToString()));
            manager.OnPreviewSelected += preview;
            manager.OnSelected += selected;
            try
            {
                manager.Clear();
                manager.Select(new FileInfo(Path.Combine(Folder.FullName, "de.xml")));
                Assert.Equal("Öffnen", manager.Lookup("Open"));
                manager.Select(new FileInfo(Path.Combine(Folder.FullName, "missing.xml")));

                // Preview handlers receive the language selected before the change, and selected
                // handlers the one after it. Clear gives the skipped first preview, whose value
                // depends on what the other test left selected, and then "selected none".
                // Selecting de.xml gives "preview none" and "selected 1031", and the missing file
                // gives "preview 1031" and "selected none".
                Assert.Equal(new[] { "selected none", "preview none", "selected 1031", "preview 1031", "selected none" }, events.Skip(1));
                Assert.Null(manager.Dictionary);
                Assert.Equal("Open", manager.Lookup("Open"));
                // A blank key gives an empty string, not the key.
                Assert.Equal("", manager.Lookup(" "));

                manager.PerformTranslation = false;
                // With translation off, Lookup returns null even for a key it would otherwise give
                // back.
                Assert.Null(manager.Lookup("Open"));
            }
            finally
            {
                // These are undone in finally so the other test, using the same instance, sees
                // translation on and no leftover handlers.
                manager.PerformTranslation = true;
                manager.OnPreviewSelected -= preview;
                manager.OnSelected -= selected;
            }
        }
    }
}
