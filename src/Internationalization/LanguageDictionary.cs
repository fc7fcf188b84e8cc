using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Alvotor.Utilities.Internationalization
{
    /// <summary>
    /// One translation file: &lt;Language LCID="1036"&gt;&lt;Entry Key="Open"&gt;Ouvrir&lt;/Entry&gt;...&lt;/Language&gt;
    /// </summary>
    public class LanguageDictionary
    {
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();

        private LanguageInformation _information = new LanguageInformation();
        public LanguageInformation Information
        {
            get { return _information; }
        }

        public void Read(FileInfo file)
        {
            if (file == null) throw new ArgumentNullException("file");

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file.FullName);

            var root = doc.DocumentElement;
            if (root == null || root.Name != "Language") throw new Exception("Root tag (Language) missing");

            int lcid;
            int.TryParse(root.GetAttribute("LCID"), out lcid);
            _information = new LanguageInformation { File = file, LCID = lcid };

            _entries.Clear();
            foreach (XmlElement entry in root.SelectNodes("Entry"))
            {
                _entries[entry.GetAttribute("Key")] = entry.InnerText;
            }
        }

        /// <summary>
        /// A key the file has no translation for comes back as itself.
        /// </summary>
        public string Lookup(string key)
        {
            string value;
            return key != null && _entries.TryGetValue(key, out value) ? value : key;
        }
    }
}
