using System.IO;
using System.Linq;
using Alvotor.Utilities.Internationalization;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class LanguageManagerTests
    {
        [Fact]
        public void SelectedLanguageTranslatesKeys()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            File.WriteAllText(Path.Combine(folder.FullName, "fr.xml"), "<Language LCID=\"1036\"><Entry Key=\"Open\">Ouvrir</Entry></Language>");
            File.WriteAllText(Path.Combine(folder.FullName, "de.xml"), "<Language LCID=\"1031\"><Entry Key=\"Open\">Öffnen</Entry></Language>");

            var manager = LanguageManager.GetInstance(folder);
            var languages = manager.GetAvailableLanguages();
            Assert.Equal(new[] { 1031, 1036 }, languages.Select(l => l.LCID).OrderBy(l => l));

            manager.Select(languages.First(l => l.LCID == 1036));
            Assert.Equal("Ouvrir", manager.Lookup("Open"));
            Assert.Equal("Close", manager.Lookup("Close"));
        }
    }
}
