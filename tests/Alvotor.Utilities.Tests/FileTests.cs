/*
 * Checks the FileInfo and DirectoryInfo extension methods that join relative names under a folder,
 * split and replace extensions, test existence and order file names naturally.
 */
using System.IO;
using Alvotor.Utilities.Extensions;
using Xunit;

namespace Alvotor.Utilities.Tests
{
    public class FileTests
    {
        [Fact]
        public void FolderGivesFilesAndFoldersInsideIt()
        {
            var folder = TestFolder.Create();
            var separator = Path.DirectorySeparatorChar.ToString();

            Assert.EndsWith(separator, folder.FullNameIncludingTrailingPathDelimiter());
            // Leading spaces and separators in the relative name are dropped, so " //a.txt" still
            // lands directly inside the folder.
            Assert.Equal(Path.Combine(folder.FullName, "a.txt"), folder.GetFileInfo(" " + separator + separator + "a.txt").FullName);
            Assert.Equal(Path.Combine(folder.FullName, "sub"), folder.GetDirectoryInfo(separator + "sub").FullName);

            var sub = folder.GetDirectoryInfo("sub");
            // The same DirectoryInfo reports false and then true, so the check reads the disk at
            // each call, not a value captured when the object was made.
            Assert.False(sub.ReallyExists());
            Directory.CreateDirectory(sub.FullName);
            Assert.True(sub.ReallyExists());
        }

        [Fact]
        public void FileNamesAndExtensions()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "movie.part1.avi"));
            // Only the last dot splits off the extension, so "movie.part1" keeps its inner dot.
            Assert.Equal("movie.part1", file.NameWithoutExtension());
            Assert.Equal("avi", file.ExtensionWithoutDot());
            Assert.Equal(Path.Combine(Path.GetTempPath(), "movie.part1.mkv"), file.ReplaceExtension("mkv").FullName);
            // ReplaceExtension accepts the new extension with or without its dot, and a name with
            // no extension gains one.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "movie.part1.srt"), file.ReplaceExtension(".srt").FullName);
            Assert.Equal("README.txt", new FileInfo("README").ReplaceExtension("txt").Name);
        }

        [Fact]
        public void FileNamesSortNaturally()
        {
            // Digit runs compare by value, so 2 sorts before 10, and a name starting with a digit
            // sorts before one starting with a letter.
            Assert.True(SortingTool.Compare_FileName_Naturally(new FileInfo("2.png"), new FileInfo("10.png")) < 0);
            Assert.True(SortingTool.Compare_FileName_Naturally(new FileInfo("a.png"), new FileInfo("b.png")) < 0);
            Assert.True(SortingTool.Compare_FileName_Naturally(new FileInfo("10.png"), new FileInfo("a.png")) < 0);
        }
    }
}
