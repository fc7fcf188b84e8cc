/*
 * Holds one shared choice of translation dictionary and answers text lookups through it. The first
 * call to GetInstance fixes the folder of XML dictionaries; languages are listed from that folder,
 * and selecting one reads its file into a LanguageDictionary. Every assignment of the selected
 * dictionary raises OnPreviewSelected with the outgoing language and then OnSelected with the
 * incoming one, either being null when there is none. Lookup falls back to the key itself when
 * nothing is selected.
 */
#region Namespace

using System;
using Alvotor.Utilities.Extensions;
using Alvotor.Logging;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
#endregion

namespace Alvotor.Utilities.Internationalization
{
    public class LanguageManager
    {
        #region Singleton implementation

        private static LanguageManager _singleton;

        private LanguageManager(DirectoryInfo translationLocation)
        {
            if (translationLocation == null) 
                throw new Exception("Internationalization requires Language Dictionary location."); 
            
            TranslationLocation = translationLocation; 
        }

        public static LanguageManager GetInstance(DirectoryInfo translationLocation = null)
        {
            // Only the first call uses translationLocation, and it must be non-null there or the
            // constructor throws; arguments to later calls are ignored.
            if (_singleton == null) 
            {
                _singleton = new LanguageManager(translationLocation);
            }
            return _singleton;   
        }
        #endregion

        #region Properties

        //indicate that translation should not be performed
        // prevent the Lookup and Substitution methods from altering the display language
        // useful of the calling object is to act as master for the translation
        private bool _performTranslation = true;
        public bool PerformTranslation
        {
            get { return _performTranslation; }
            set { _performTranslation = value; }
        }

        public List<LanguageInformation> GetAvailableLanguages(bool autoSelect = false)
        {
            var languages = new List<LanguageInformation>();
            if (TranslationLocation == null) return languages;
            // A missing folder is created, so the loop then finds no files and the list comes back
            // empty.
            if (!TranslationLocation.ReallyExists()) TranslationLocation.Create();

            var currentLCID = CultureInfo.CurrentCulture.LCID;
            // Each top-level *.xml file is read in full, and its LanguageInformation records the
            // file so Select(LanguageInformation) can reopen it.
            foreach (var file in TranslationLocation.GetFiles("*.xml", SearchOption.TopDirectoryOnly))
            {
                var dictionary = new LanguageDictionary();
                dictionary.Read(file);
                dictionary.Information.File = file;
                languages.Add(dictionary.Information);

                if (autoSelect)
                {
                    // Each match reassigns Dictionary and raises both events, so when several
                    // files share the current culture's LCID the last one enumerated stays
                    // selected.
                    if (currentLCID == dictionary.Information.LCID) Dictionary = dictionary;
                }
            }

            return languages;
        }

        private DirectoryInfo _translationLocation;
        public DirectoryInfo TranslationLocation
        {
            get { return _translationLocation; }
            private set { _translationLocation = value; }
        }

        private LanguageDictionary _dictionary;
        public LanguageDictionary Dictionary
        {
            get { return _dictionary; }
            private set
            {
                // The preview event carries the outgoing language before the field changes, so
                // handlers can still see the old Dictionary.
                if (Dictionary != null && Dictionary.Information != null) 
                    NotifyOnPreviewSelected(Dictionary.Information);
                else 
                    NotifyOnPreviewSelected(null);

                _dictionary = value;

                // Raised on every assignment, even when the same dictionary or null is set again.
                if (Dictionary != null && Dictionary.Information != null) 
                    NotifyOnSelected(Dictionary.Information);
                else 
                    NotifyOnSelected(null);
            }
        }
        #endregion

        #region Logging

        private LogMessageSource _logSource = new LogMessageSource("Language Manager", "Core");
        
        public LogMessageSource LogSource
        {
            get { return _logSource; }
            set { _logSource = value; }
        }

        public LogLevel _logFilter = LogLevel.Warning;
        public LogLevel LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        protected void Log(string message, LogLevel level = LogLevel.Info)
        {
            // Messages whose level compares below LogFilter, Warning by default, are dropped
            // before reaching the Logger.
            if (level < _logFilter) return;
            Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }
        #endregion

        #region Events

        protected object _eventLocker = new Object();

        protected object EventLocker
        {
            get
            {
                // check as the _eventLocker may not have been initialised if the introp object was created in code
                if (_eventLocker == null) _eventLocker = new Object();
                return _eventLocker;
            }
        }


        public delegate void PreviewSelectedDelegate(LanguageInformation information);
        protected PreviewSelectedDelegate _onPreviewSelected;
        public event PreviewSelectedDelegate OnPreviewSelected
        {
            add { lock (EventLocker) { _onPreviewSelected += value; } }
            remove
            {
                lock (EventLocker)
                {
                    // Removing a null handler clears every subscriber instead of doing nothing.
                    if (value == null)
                        _onPreviewSelected = null;
                    else
                        _onPreviewSelected -= value;
                }
            }
        }
        protected virtual void NotifyOnPreviewSelected(LanguageInformation information)
        {
            PreviewSelectedDelegate handler;
            // The delegate is copied under the lock and called outside it, so handlers may
            // subscribe or unsubscribe without blocking and a concurrent removal cannot null it
            // between the check and the call.
            lock (EventLocker) { handler = _onPreviewSelected; }
            if (handler != null)
                handler(information);
        }


        // on selected: new Dictionary read and ready
        public delegate void SelectedDelegate(LanguageInformation information);
        protected SelectedDelegate _onSelected;
        public event SelectedDelegate OnSelected
        {
            add { lock (EventLocker) { _onSelected += value; } }
            remove
            {
                lock (EventLocker)
                {
                    if (value == null)
                        _onSelected = null;
                    else
                        _onSelected -= value;
                }
            }
        }
        protected virtual void NotifyOnSelected(LanguageInformation information)
        {
            SelectedDelegate handler;
            lock (EventLocker) { handler = _onSelected; }
            if (handler != null)
                handler(information);
        }
        #endregion



        public void Select(FileInfo file)
        {
            if (file == null || !file.ReallyExists())
            {
                // A null or missing file deselects, raising both events with OnSelected receiving
                // null.
                Dictionary = null;
            }
            else
            {
                var dictionary = new LanguageDictionary();
                dictionary.Read(file);
                dictionary.Information.File = file;
                // The file is read before the assignment, so if reading throws the current
                // selection is kept and no events fire.
                Dictionary = dictionary;
            }
        }

        public void Select(LanguageInformation languageInfo)
        {
            // A null argument changes nothing and raises no events, unlike a null FileInfo.
            if (languageInfo == null) return;
            Select(languageInfo.File);
        }


        public void Clear()
        {
            Dictionary = null;
        }


        public string Lookup(string key)
        {
            // Returns null when translation is off, "" for an empty key, the key itself when no
            // dictionary is selected, and the dictionary's answer otherwise.
            if (!PerformTranslation) return null;

            if (key.IsNullOrReallyEmpty()) return "";
            if (Dictionary == null) return key;
            return Dictionary.Lookup(key);
        }

    }
}
