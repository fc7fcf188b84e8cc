using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   /// <summary>
   /// One item of an ItemSearchResponse or ItemLookupResponse.
   /// </summary>
   public class AmazonDisc
   {
      public String Asin { get; set; }
      public String Title { get; set; }
      public String ImageUrl { get; set; }

      /// <summary>
      /// Null or empty data gives an empty list; an item without an ASIN is skipped.
      /// </summary>
      public static List<AmazonDisc> ReadDiscs(Byte[] data)
      {
         List<AmazonDisc> discs = new List<AmazonDisc>();
         if (data == null || data.Length == 0)
            return discs;

         XmlDocument doc = new XmlDocument();
         doc.XmlResolver = null;
         doc.Load(new MemoryStream(data));

         // The reply uses a default namespace, so "x" is bound to it for XPath.
         XmlNamespaceManager man = new XmlNamespaceManager(doc.NameTable);
         man.AddNamespace("x", doc.DocumentElement.NamespaceURI);

         foreach (XmlNode item in doc.DocumentElement.SelectNodes("x:Items/x:Item", man))
         {
            XmlNode asin = item.SelectSingleNode("x:ASIN", man);
            if (asin == null || String.IsNullOrEmpty(asin.InnerText))
               continue;

            XmlNode title = item.SelectSingleNode("x:ItemAttributes/x:Title", man);
            XmlNode imageUrl = item.SelectSingleNode("x:LargeImage/x:URL", man);
            discs.Add(new AmazonDisc
            {
               Asin = asin.InnerText,
               Title = title == null ? null : title.InnerText,
               ImageUrl = imageUrl == null ? null : imageUrl.InnerText
            });
         }
         return discs;
      }
   }
}
