using System.IO;

namespace Alvotor.Utilities.Internationalization
{
    /// <summary>
    /// What a translation file says of itself, and where it was read from.
    /// </summary>
    public class LanguageInformation
    {
        public FileInfo File { get; set; }
        public int LCID { get; set; }
    }
}
