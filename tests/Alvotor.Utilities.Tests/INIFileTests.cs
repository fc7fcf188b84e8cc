/*
 * Checks INIFile by writing values of several types, editing and saving them, then reading them
 * back through a fresh instance on the same path. Other tests check the exceptions for missing
 * sections and keys. They also check that a file with a byte order mark is saved again in its own
 * encoding, mark included. Each test writes under its own folder from TestFolder.Create.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Alvotor.Utilities.INI;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class INIFileTests
    {
        [Fact]
        public void ValuesAreSavedAndReadBack()
        {
            // The test never creates the sub folder, so writing the file must create it.
            var path = Path.Combine(TestFolder.Create().FullName, "sub", "settings.ini");
            var ini = new INIFile(new FileInfo(path));
            // The value holds an equals sign, and reading it back whole shows the sign inside a
            // value survives the save.
            ini.WriteString("Main", "Name", "a=b");
            ini.WriteBool("Main", "AsInt", true);
            // BoolAsInt is switched off between the two writes, and the saved lines show it
            // applies per write: AsInt=1 before the switch, AsText=true after it.
            ini.BoolAsInt = false;
            ini.WriteBool("Main", "AsText", true);
            ini.WriteBool("Main", "Off", false);
            ini.WriteInt("Numbers", "Count", -12);
            ini.WriteFloat("Numbers", "Ratio", 2.46f);
            ini.WriteString("Numbers", "Gone", "x");
            ini.WriteString("Extra", "Key", "y");
            ini.DeleteKey("Numbers", "Gone");
            ini.DeleteSection("Extra");
            ini.Save();

            Assert.Contains("AsInt=1", File.ReadAllLines(path));
            Assert.Contains("AsText=true", File.ReadAllLines(path));

            var read = new INIFile(new FileInfo(path));
            // Sections come back in the order they were first written, and the deleted Extra
            // section is gone.
            Assert.Equal(new[] { "Main", "Numbers" }, read.ListSections());
            Assert.Equal("a=b", read.ReadString("Main", "Name"));
            Assert.True(read.ReadBool("Main", "AsInt"));
            Assert.True(read.ReadBool("Main", "AsText"));
            Assert.False(read.ReadBool("Main", "Off"));
            Assert.Equal(-12, read.ReadInt("Numbers", "Count"));
            // 2.46 is expected back as 2.5, so the stored text keeps one decimal. The expected
            // value is parsed in the current culture, just as ReadFloat sees it.
            Assert.Equal(float.Parse(2.5f.ToString()), read.ReadFloat("Numbers", "Ratio"));
            Assert.False(read.HasKey("Numbers", "Gone"));
            Assert.False(read.HasSection("Extra"));
        }

        [Fact]
        public void MissingSectionsAndKeysThrow()
        {
            // The instance has no file, yet writes and reads still work on its contents because
            // nothing here is saved.
            var ini = new INIFile(null);
            ini.WriteString("Main", "Name", "value");

            Assert.Equal("Section not found", Assert.Throws<Exception>(() => ini.ReadString("Other", "Name")).Message);
            Assert.Equal("Key not found", Assert.Throws<Exception>(() => ini.ReadString("Main", "Other")).Message);
            Assert.Equal("Section not found", Assert.Throws<Exception>(() => ini.DeleteSection("Other")).Message);
            Assert.Equal("Key not found", Assert.Throws<Exception>(() => ini.DeleteKey("Main", "Other")).Message);
            // An empty value is refused with ArgumentNullException rather than stored.
            Assert.Throws<ArgumentNullException>(() => ini.WriteString("Main", "Name", ""));
        }

        [Fact]
        public void Utf8WithAByteOrderMarkIsWrittenBackAsUtf8()
        {
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "utf8.ini"));
            // Encoding.UTF8 writes the three-byte mark, and the save must keep it.
            File.WriteAllText(file.FullName, "[Main]\nName=Zoë\n", Encoding.UTF8);

            var ini = new INIFile(file);
            Assert.Equal("Zoë", ini.ReadString("Main", "Name"));
            ini.WriteString("Main", "City", "Köln");
            ini.Save();

            var bytes = File.ReadAllBytes(file.FullName);
            Assert.Equal(new byte[] { 0xef, 0xbb, 0xbf }, bytes.Take(3));
            Assert.Contains("City=Köln", Encoding.UTF8.GetString(bytes));
        }

        [Theory]
        [InlineData(1200)]  // UTF-16 little-endian, mark FF FE
        [InlineData(12000)] // UTF-32 little-endian, mark FF FE 00 00
        [InlineData(1201)]  // UTF-16 big-endian, mark FE FF
        public void UnicodeWithAByteOrderMarkIsWrittenBackInTheSameEncoding(int codePage)
        {
            // Each code page gives an encoding whose preamble is its byte order mark.
            var encoding = Encoding.GetEncoding(codePage);
            var file = new FileInfo(Path.Combine(TestFolder.Create().FullName, "unicode.ini"));
            File.WriteAllText(file.FullName, "[Titres]\nFilm=Amélie\n", encoding);

            var ini = new INIFile(file);
            ini.WriteString("Titres", "Ville", "Zürich");
            ini.Save();

            // The saved file must start with the same preamble, and a fresh read must decode both
            // the original and the added accented values.
            Assert.Equal(encoding.GetPreamble(), File.ReadAllBytes(file.FullName).Take(encoding.GetPreamble().Length));
            var read = new INIFile(file);
            Assert.Equal("Amélie", read.ReadString("Titres", "Film"));
            Assert.Equal("Zürich", read.ReadString("Titres", "Ville"));
        }
    }
}
