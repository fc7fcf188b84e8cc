/*
 * Keeps an INI file in memory as a map from section name to a map of key to value, with one lock
 * guarding the maps. The constructor loads the file when it exists. Reads and writes then touch
 * only the in-memory maps, and nothing reaches the disk until Save rewrites the whole file.
 * Loading detects the text encoding from the byte order mark and remembers it, so saving writes
 * back in that encoding. Typed readers and writers convert to and from the stored strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.INI
{
    #region Public classes

    /// <summary>
    /// A class for reading and writing INI files.
    /// Supports Section.Key.Value trees as well as standard comments.
    /// </summary>
    public class INIFile
    {
        #region Properties

        private FileInfo _file;
        /// <summary>
        /// Set only by the constructor and Save; Read and Write use it to locate the file.
        /// </summary>
        public FileInfo File
        {
            get { return _file; }
            private set { _file = value; }
        }


        private Encoding _encode = Encoding.Default;
        /// <summary>
        /// Starts as Encoding.Default and is replaced by the detected encoding whenever a file is
        /// loaded; Write uses it when saving.
        /// </summary>
        public Encoding Encode
        {
            get { return _encode; }
            set { _encode = value; }
        }

        private bool _boolAsInt = true;
        /// <summary>
        /// Chooses how WriteBool stores values: "1"/"0" when true, "true"/"false" otherwise.
        /// ReadBool accepts both forms.
        /// </summary>
        public bool BoolAsInt
        {
            get { return _boolAsInt; }
            set { _boolAsInt = value; }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Taken for every read and write of the maps; File and Encode are not covered by it.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Section and key names compare case-sensitively with the default string comparer, and
        /// loading replaces this whole map.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _data =
            new Dictionary<string, Dictionary<string, string>>();
        #endregion


        /// <summary>
        /// Initiates the class and opens file if exists
        /// </summary>
        /// <param name="file">Full path to INI file</param> 
        public INIFile(FileInfo file)
        {
            File = file;

            // A missing file leaves the maps empty and the first Save creates it; a null file also
            // starts empty but needs Save(file).
            if (File != null && File.Exists)
            {
                Read();
            }
        }

        public void Save(FileInfo file = null)
        {
            if (file != null) File = file;
            // Overwrites the target with the current maps, so sections or keys deleted in memory
            // disappear from the file.
            Write();
        }


        #region INI Navigation and reading

        public List<string> ListSections()
        {
            lock (_locker)
            {
                // Returns a copy, so callers may change the maps while iterating over it.
                return _data.Keys.ToList();
            }
        }

        public bool HasSection(string section)
        {
            lock (_locker)
            {
                return _data.ContainsKey(section);
            }
        }

        public void DeleteSection(string section)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            
            lock (_locker)
            {
                // Deleting an absent section throws instead of being ignored.
                if (!_data.ContainsKey(section)) throw new Exception("Section not found");
                _data.Remove(section);
            }
        }

    

        public List<string> ListKeys(string section)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            
            lock (_locker)
            {
                if (!_data.ContainsKey(section)) throw new Exception("Section not found");
                return _data[section].Keys.ToList();
            }
        }

        public bool HasKey(string section, string key)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");

            lock (_locker)
            {
                if (!_data.ContainsKey(section)) throw new Exception("Section not found");
                // A missing section throws instead of returning false, so call HasSection first
                // when it may be absent.
                return _data[section].ContainsKey(key);
            }
        }

        public void DeleteKey(string section, string key)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            
            lock (_locker)
            {
                if (!_data.ContainsKey(section)) throw new Exception("Section not found");
                var sectionDictionnary = _data[section];
                // An absent section or key throws, so deleting the same key twice fails.
                if (!sectionDictionnary.ContainsKey(key)) throw new Exception("Key not found");
                sectionDictionnary.Remove(key);
            }
        }

        public string ReadString(string section, string key)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

            lock (_locker)
            {
                if (!_data.ContainsKey(section)) throw new Exception("Section not found");
                var sectionDictionnary = _data[section];
                if (!sectionDictionnary.ContainsKey(key)) throw new Exception("Key not found");
                var value = sectionDictionnary[key];
                // Keys stored by WriteEmptyString, or read as "key=" from a file, throw here;
                // HasKey tells them apart from missing keys.
                if (string.IsNullOrEmpty(value)) throw new Exception("Key invalid"); 
                return value;
            }
        }

        public void WriteString(string section, string key, string value)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");
            // Empty values are rejected here; WriteEmptyString is the way to store one.
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

            lock (_locker)
            {
                Dictionary<string, string> sectionDictionnary;
                if (_data.ContainsKey(section))
                {
                    sectionDictionnary = _data[section];
                }
                else
                {
                    sectionDictionnary = new Dictionary<string, string>();
                    _data.Add(section, sectionDictionnary);
                }

                // Writing an existing key replaces its value; new keys and sections are created on
                // demand.
                if (sectionDictionnary.ContainsKey(key))
                {
                    sectionDictionnary[key] = value;
                }
                else
                {
                    sectionDictionnary.Add(key, value);
                }
            }
        }

        public void WriteEmptyString(string section, string key)
        {
            if (string.IsNullOrEmpty(section)) throw new ArgumentNullException("section");
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

            lock (_locker)
            {
                Dictionary<string, string> sectionDictionnary;
                if (_data.ContainsKey(section))
                {
                    sectionDictionnary = _data[section];
                }
                else
                {
                    sectionDictionnary = new Dictionary<string, string>();
                    _data.Add(section, sectionDictionnary);
                }

                if (sectionDictionnary.ContainsKey(key))
                {
                    sectionDictionnary[key] = "";
                }
                else
                {
                    sectionDictionnary.Add(key, "");
                }
            }
        }


        public bool ReadBool(string section, string key)
        {

            var value = ReadString(section, key);
            // Only "1" or "true" in any case read as true; "0", "yes" or any other text reads as
            // false, while a missing or empty value throws.
            return value.Equals("1") || value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public void WriteBool(string section, string key, bool value)
        {
            if (BoolAsInt)
            {
                if (value) WriteString(section, key, "1");
                else WriteString(section, key, "0");
            }
            else
            {
                if (value) WriteString(section, key, "true");
                else WriteString(section, key, "false");
            }
        }


        public int ReadInt(string section, string key)
        {
            // Parses with the current culture and throws FormatException on non-numeric text.
            return int.Parse(ReadString(section, key));
        }

        public void WriteInt(string section, string key, int value)
        {
            WriteString(section, key, value.ToString());
        }

        public float ReadFloat(string section, string key)
        {
            // Parses with the current culture, as WriteFloat formats with it, so a file written
            // under one decimal separator may not parse under another.
            return float.Parse(ReadString(section, key));
        }

        public void WriteFloat(string section, string key, float value, string format = "0.0")
        {
            // The default format keeps one decimal, so 2.37 is stored as "2.4" and reads back as
            // 2.4.
            WriteString(section, key, value.ToString(format));
        }

        #endregion

        #region Reading and writing files

        /// <summary>
        /// Opens the INI file and reads it's content into the dictionary.
        /// </summary>
        private void Read()
        {
            if (File == null) throw new Exception("File not specified");
            if (!File.Exists) throw new Exception("File not found");

            // The detected encoding is kept in _encode so that a later Save writes the same
            // encoding back.
            _encode = GetFileEncoding(_file);
            using (var reader = new StreamReader(File.FullName, _encode))
            {
                Read(reader);
            }
        }

        private void Read(StreamReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");

            lock (_locker)
            {
                // Replacing the map drops anything written in memory before the load.
                _data = new Dictionary<string, Dictionary<string, string>>();


                string line;
                string currentSection = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // A line like "[General]" opens section General; a repeated section name makes
                    // Dictionary.Add throw, as does a repeated key within a section.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        currentSection = line.Substring(1, line.Length - 2);
                        _data.Add(currentSection, new Dictionary<string, string>());
                    }

                    else if (!string.IsNullOrEmpty(currentSection) && line.Contains("="))
                    {
                        // Splits at the first '=' only and trims nothing, so "url = a=b" gives key
                        // "url " and value " a=b". Lines before the first section or without '='
                        // are skipped, so such comment lines are not kept and are gone after the
                        // next Save.
                        var pair = line.Split("=".ToCharArray(), 2);
                        if (pair.Count() == 2)
                            _data[currentSection].Add(pair[0], pair[1]);
                    }
                }
            }
        }


        private void Write()
        {
            if (File == null) throw new Exception("File not specified");

            var fileDirectory = File.Directory;
            if (fileDirectory != null)
            {
                // Creates the whole folder chain if needed and does nothing when it already
                // exists.
                System.IO.Directory.CreateDirectory(fileDirectory.FullName);
                fileDirectory.Refresh();
            }

            // append is false, so the file is truncated and fully rewritten.
            using (var writer = new StreamWriter(_file.FullName, false, _encode))
            {
                Write(writer);
            }
        }

        private void Write(StreamWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            lock (_locker)
            {
                // Sections and keys come out in dictionary enumeration order with no blank lines
                // between them, each key written as key=value.
                foreach (var sectionName in _data.Keys)
                {
                    var section = _data[sectionName];
                    writer.WriteLine("[" + sectionName + "]");

                    foreach (var key in section.Keys)
                    {
                        writer.WriteLine(key + "=" + section[key]);
                    }
                }
            }
        }

        #endregion

        #region File encoding utilities

        public static Encoding GetFileEncoding(FileInfo file)
        {
            if (file == null) throw new ArgumentNullException("file");
            if (!file.Exists) throw new ArgumentNullException("File not found");
            return GetFileEncoding(file.FullName);
        }

        public static Encoding GetFileEncoding(string srcFile)
        {
            // *** Detect byte order mark if any - otherwise assume default
            var encoding = Encoding.Default;
            // Only the first few bytes are checked against known byte order marks. A file shorter
            // than that leaves zeros, so a file holding only the UTF-16 mark matches the UTF-32 one.
            var buffer = new byte[5];

            using (var file = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
            {
                file.Read(buffer, 0, buffer.Length);
            }

            // The UTF-32 little-endian mark starts with the UTF-16 one, FF FE, so it has to be
            // tested first; with no known mark the result stays Encoding.Default.
            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
                encoding = Encoding.UTF8;
            else if (buffer[0] == 0xff && buffer[1] == 0xfe && buffer[2] == 0 && buffer[3] == 0)
                encoding = Encoding.UTF32;
            else if (buffer[0] == 0xff && buffer[1] == 0xfe)
                encoding = Encoding.Unicode;
            else if (buffer[0] == 0xfe && buffer[1] == 0xff)
                encoding = Encoding.BigEndianUnicode;
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
                encoding = new UTF32Encoding(true, true);
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
                encoding = Encoding.UTF7;

            return encoding;
        }
        #endregion
    }
    #endregion
}
