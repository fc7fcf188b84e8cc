/*
 * Splits and rewrites file names by the extension that FileInfo.Extension reports, which is only
 * the part from the last dot. A null FileInfo gives null, or false for ReallyExists, instead of an
 * exception.
 */
using System.IO;

namespace Alvotor.Utilities.Extensions
{
    public static class FileInfoExtensions
    {
        public static string NameWithoutExtension(this FileInfo source)
        {
            if (source == null) return null;
            var name = source.Name;
            var extension = source.Extension;
            // For "report.tar.gz" the extension is ".gz", leaving "report.tar".
            return extension.Length > 0 ? name.SafeSubstring(0, name.Length - extension.Length) : name;
        }

        public static string ExtensionWithoutDot(this FileInfo source)
        {
            if (source == null) return null;
            var extension = source.Extension;
            return extension.Length > 0 ? extension.SafeSubstring(1, extension.Length) : extension;
        }
    
        public static bool ReallyExists(this FileInfo source)
        {
            if (source == null) return false;
            source.Refresh();
            return source.Exists;
        }

        public static FileInfo ReplaceExtension(this FileInfo source, string newExtension)
        {
            if (source == null) return null;
            var path = source.FullName;
            var extension = source.Extension;
            // "md" and ".md" are treated alike, and newExtension must not be null. C:\x\a.txt
            // becomes C:\x\a.md, and a name without an extension gets the new one appended.
            if (!newExtension.StartsWith(".")) newExtension = "." + newExtension;
// ReSharper disable once AssignNullToNotNullAttribute
            return extension.Length > 0 ? new FileInfo(path.SafeSubstring(0, path.Length - extension.Length) + newExtension) : new FileInfo(path + newExtension);
        }

    }
}
