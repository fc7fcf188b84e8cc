/*
 * Parses a studios element of a TheMovieDB reply into a list of studios. ReadStudios walks the
 * studio children, ReadStudio copies their id, name and url attributes, and entries that throw or
 * fail IsValid are dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    public class TmdbStudio
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        #region Public Methods

        /// <summary>
        /// A studio is kept only with a positive Id and a non-empty Url; an empty Name does not
        /// disqualify it.
        /// </summary>
        public bool IsValid()
        {
            if (Id <= 0) {
                return false;
            }
            if (string.IsNullOrEmpty(Url)) {
                return false;
            }
            return true;
        }

        #endregion Public Methods

        #region Conversion Methods

        /// <summary>
        /// Builds one studio from the attributes of a studio element; missing attributes leave the
        /// defaults. A null or differently named node throws, which ReadStudios catches.
        /// </summary>
        private static TmdbStudio ReadStudio(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("studio").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (studio) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );
            
            TmdbStudio studio = new TmdbStudio ();

            var att = xmlNode.Attributes ["id"];
            if(att != null){ 
                // A non-numeric id is swallowed and leaves Id at 0, so IsValid rejects the studio.
                try{ studio.Id = int.Parse(att.Value); } catch{} }

            att = xmlNode.Attributes ["name"];
            if(att != null){ 
                studio.Name = att.Value; }

            att = xmlNode.Attributes ["url"];
            if(att != null){ 
                studio.Url = att.Value; }

            return studio;
        }

        /// <summary>
        /// Returns the valid studios in document order, possibly none. It throws only when the node
        /// is null or not named "studios".
        /// </summary>
        public static List<TmdbStudio> ReadStudios(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("studios").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (studios) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );
            
            List<TmdbStudio> studios = new List<TmdbStudio>();

            XmlNodeList xmlNodeList = xmlNode.SelectNodes ("x:studio", man);
            foreach (XmlNode node in xmlNodeList)
            {
                try{
                    var temp = ReadStudio (node);
                    if (temp != null && temp.IsValid ()) {
                        studios.Add (temp);
                    }
                } catch {}
            }
            return studios;
        }

        #endregion Conversion Methods

    }
}
