/*
 * Parses a languages_spoken element of a TheMovieDB reply into a list of spoken languages.
 * ReadLanguages walks the language_spoken children, ReadLanguage copies their code, name and
 * native_name attributes, and entries that throw or lack a code or name are dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    public class TmdbSpokenLanguage
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string NativeName { get; set; }

        #region Public Methods

        /// <summary>
        /// A language needs both a non-empty Code and a non-empty Name; NativeName is optional.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Code)) {
                return false;
            }
            if (string.IsNullOrEmpty(Name)) {
                return false;
            }
            return true;
        }

        #endregion Public Methods

        #region Conversion Methods

        /// <summary>
        /// Copies the three attributes of one language_spoken element, leaving a property null when
        /// its attribute is absent. It throws on a null or differently named node; ReadLanguages
        /// catches that.
        /// </summary>
        private static TmdbSpokenLanguage ReadLanguage(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("language_spoken").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (language_spoken) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );
            
            TmdbSpokenLanguage language = new TmdbSpokenLanguage ();

            var att = xmlNode.Attributes ["code"];
            if(att != null){ 
                language.Code = att.Value; }

            att = xmlNode.Attributes ["name"];
            if(att != null){ 
                language.Name = att.Value; }

            att = xmlNode.Attributes ["native_name"];
            if(att != null){ 
                language.NativeName = att.Value; }

            return language;
        }

        /// <summary>
        /// Returns the valid languages in document order, possibly none. It throws only when the
        /// node is null or not named "languages_spoken".
        /// </summary>
        public static List<TmdbSpokenLanguage> ReadLanguages(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("languages_spoken").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (languages_spoken) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );
            
            List<TmdbSpokenLanguage> langs = new List<TmdbSpokenLanguage>();

            // The "x" prefix is mapped to the parent's namespace, so children in another namespace
            // are not matched.
            XmlNodeList xmlNodeList = xmlNode.SelectNodes ("x:language_spoken", man);
            foreach (XmlNode node in xmlNodeList)
            {
                try{
                    var temp = ReadLanguage (node);
                    if (temp != null && temp.IsValid ()) {
                        langs.Add (temp);
                    }
                } catch {}
            }

            return langs;
        }
#endregion Conversion Methods

    }
}
