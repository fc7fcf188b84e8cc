/*
 * Parses a cast element from a TheMovieDB reply into a list of people, one per person child. Every
 * value comes from an attribute of the person element, and the numeric ones stay 0 when they fail
 * to parse. ReadPersons drops entries that throw or fail IsValid, and TmdbMovie's Actors and
 * Directors filter and sort the result by Job and Order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Alvotor.Utilities.MediaIDServices.TheMovieDB
{
    public class TmdbPerson
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public string Job { get; set; }
        public string Character { get; set; }
        public string Thumb { get; set; }
        public string Url { get; set; }
        public int Order { get; set; }
        public int CastId { get; set; }

        #region Public Methods

        /// <summary>
        /// A person is kept only with a positive Id and a non-empty Name; Job may be absent.
        /// </summary>
        public bool IsValid()
        {
            if (Id <= 0) {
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
        /// Builds one person from the attributes of a person element; absent attributes leave
        /// properties null or 0. It throws on a null node or a differently named element, which
        /// ReadPersons catches.
        /// </summary>
        private static TmdbPerson ReadPerson(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("person").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (image) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );

            TmdbPerson person = new TmdbPerson ();

            var att = xmlNode.Attributes ["id"];
            if(att != null){ 
                // A non-numeric id is swallowed, so Id stays 0 and IsValid rejects the person.
                try{ person.Id = int.Parse(att.Value); } catch{} }

            att = xmlNode.Attributes ["name"];
            if(att != null){ 
                person.Name = att.Value; }

            att = xmlNode.Attributes ["department"];
            if(att != null){ 
                person.Department = att.Value; }

            att = xmlNode.Attributes ["job"];
            if(att != null){ 
                person.Job = att.Value; }

            att = xmlNode.Attributes ["character"];
            if(att != null){ 
                person.Character = att.Value; }

            att = xmlNode.Attributes ["thumb"];
            if(att != null){ 
                person.Thumb = att.Value; }

            att = xmlNode.Attributes ["url"];
            if(att != null){ 
                person.Url = att.Value; }

            att = xmlNode.Attributes ["order"];
            if(att != null){ 
                // Order drives the sort in TmdbMovie.Actors and Directors; when it is missing or
                // unparsable it is 0, so such people sort first.
                try{ person.Order = int.Parse(att.Value); } catch{} }

            att = xmlNode.Attributes ["cast_id"];
            if(att != null){ 
                try{ person.CastId = int.Parse(att.Value); } catch{} }

            return person;
        }

        /// <summary>
        /// Reads the person children of a cast element in document order. It throws for a null node
        /// or a node not named "cast", and otherwise returns a possibly empty list.
        /// </summary>
        public static List<TmdbPerson> ReadPersons(XmlNode xmlNode)
        {
            #region Checks
            if (xmlNode == null) {
                throw new ArgumentNullException ("xmlNode");
            }

            if (!("cast").Equals(xmlNode.Name))
            {
                throw new Exception ("Root tag (cast) missing");
            }
            #endregion

            XmlNamespaceManager man = new XmlNamespaceManager( xmlNode.OwnerDocument.NameTable );
            man.AddNamespace( "x", xmlNode.NamespaceURI );
            
            List<TmdbPerson> people = new List<TmdbPerson>();

            // Only direct person children in the cast element's own namespace are selected, via
            // the "x" prefix mapped above.
            XmlNodeList xmlNodeList = xmlNode.SelectNodes ("x:person", man);
            foreach (XmlNode node in xmlNodeList)
            {
                try{
                    var temp = ReadPerson (node);
                    if (temp != null && temp.IsValid ()) {
                        people.Add (temp);
                    }
                } catch {}
            }

            return people;
        }

        #endregion Conversion Methods
    }
}
