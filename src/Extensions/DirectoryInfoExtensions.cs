/*
 * Builds paths under a DirectoryInfo and checks its existence against the disk. Child files and
 * folders are joined onto the full name after making sure that name ends in a separator. The child
 * name is first trimmed and stripped of leading separators, so a rooted-looking child still lands
 * inside the directory.
 */
using System.IO;

namespace Alvotor.Utilities.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Check if path exists and refresh information
        /// </summary>
        /// <param name="source">Path</param>
        /// <returns>True is path exists</returns>
        public static bool ReallyExists(this DirectoryInfo source)
        {
            if (source == null) return false;
            // DirectoryInfo caches Exists; the refresh makes it reflect the disk at this moment.
            source.Refresh();
            return source.Exists;
        }


        public static string FullNameIncludingTrailingPathDelimiter(this DirectoryInfo source) 
        {
            // A null directory yields an empty string instead of a path.
            if (source == null) return "";
            // Check if path contains trailing '.\': path already terminated
            if (source.FullName.EndsWith(Path.DirectorySeparatorChar.ToString())) return source.FullName;
            // Otherwise add ending: path now terminated!
            return source.FullName + Path.DirectorySeparatorChar.ToString();
        }

        public static FileInfo GetFileInfo(this DirectoryInfo source, string filename) 
        {
            if (source == null) return null;
            var directoryPath = source.FullNameIncludingTrailingPathDelimiter();

            // filename must not be null; with \ as separator, " \report.txt " under C:\Data gives
            // C:\Data\report.txt.
            filename = filename.Trim();
            while (filename.StartsWith(Path.DirectorySeparatorChar.ToString())) filename = filename.Substring(1);

            return new FileInfo(directoryPath + filename);
        }


        public static DirectoryInfo GetDirectoryInfo(this DirectoryInfo source, string folder) 
        {
            if (source == null) return null;
            var directoryPath = source.FullNameIncludingTrailingPathDelimiter();

            folder = folder.Trim();
            while (folder.StartsWith(Path.DirectorySeparatorChar.ToString())) folder = folder.Substring(1);

            return new DirectoryInfo(directoryPath + folder);
        }

    }
}
