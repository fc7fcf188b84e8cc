using System.IO;

namespace Alvotor.Utilities.Tests
{
    internal static class TestFolder
    {
        /// <summary>
        /// A new empty folder under the system's temporary folder.
        /// </summary>
        public static DirectoryInfo Create()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alvotor-tests", Path.GetRandomFileName()));
        }
    }
}
