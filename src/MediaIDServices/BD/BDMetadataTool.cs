/*
 * Reads a disc's title and its best thumbnail reference from a fixed metadata XML file on a drive.
 * The public methods build the file path from the drive letter and load the file with GetXML. They
 * then pass the document to GetTitle and GetThumbnail, which both check the same disclib and
 * di:discinfo structure before reading their own child elements. GetInformation loads the file
 * once and uses it for both reads. A missing file, a wrong structure or a parse error reaches the
 * caller as an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Alvotor.Utilities.MediaIDServices.BD
{
   public static class BDMetadataTool
   {
      private static FileInfo StandardLocation(String driveLetter)
      {
         if (String.IsNullOrEmpty(driveLetter))
            throw new ArgumentNullException("driveLetter");

         StringBuilder info = new StringBuilder();
         // Only the first character is used, so E, E: and E:\ all point to the same file on drive
         // E.
         info.Append(driveLetter.Substring(0, 1));
         info.Append(@":\BDMV\META\DL\bdmt_eng.xml");
         return new FileInfo(info.ToString());
      }

      private static XmlDocument GetXML(FileInfo file)
      {
         if (file == null)
            throw new ArgumentNullException("file");
         if (!file.Exists)
            throw new ArgumentNullException("File not found");

         XmlDocument doc = new XmlDocument();
         // With no resolver set, the loader does not fetch any external DTDs or entities that the
         // file refers to.
         doc.XmlResolver = null;
         doc.Load(file.FullName);

         return doc;
      }

      private static String GetTitle(XmlDocument doc)
      {
         if (doc == null)
            throw new ArgumentNullException("doc");

         XmlElement root = doc.DocumentElement;
         if (root.Name != "disclib")
            throw new Exception("Root tag (disclib) missing");

         // FirstChild is the first node of any kind, so a comment placed before di:discinfo fails
         // this check; the name test also requires the literal prefix di.
         XmlNode currentNode = root.FirstChild;
         if (currentNode == null)
            throw new Exception("First element missing");
         if (currentNode.Name != "di:discinfo")
            throw new Exception("First element (di:discinfo) missing");

         //WARNING: Important to use namespace
         XmlNamespaceManager nsmgr = new XmlNamespaceManager(currentNode.OwnerDocument.NameTable);
         // The di prefix is bound to whatever namespace URI the discinfo element carries, so the
         // XPath queries below can find its children; without this binding the di: prefix in those
         // queries could not be resolved.
         nsmgr.AddNamespace("di", currentNode.NamespaceURI);

         currentNode = currentNode.SelectSingleNode("di:title", nsmgr);
         if (currentNode == null)
            throw new Exception("Title element missing");

         currentNode = currentNode.SelectSingleNode("di:name", nsmgr);
         if (currentNode == null)
            throw new Exception("Name element missing");

         // The name must begin with a text node, so an empty name element or one that starts with
         // a child element throws.
         currentNode = currentNode.FirstChild;
         if (currentNode == null)
            throw new Exception("Name interior missing");
         if (currentNode.NodeType != XmlNodeType.Text)
            throw new Exception("Name is not text");

         return currentNode.Value;
      }

      private static String GetThumbnail(XmlDocument doc)
      {
         if (doc == null)
            throw new ArgumentNullException("doc");

         XmlElement root = doc.DocumentElement;
         if (root.Name != "disclib")
            throw new Exception("Root tag (disclib) missing");

         XmlNode currentNode = root.FirstChild;
         if (currentNode == null)
            throw new Exception("First element missing");
         if (currentNode.Name != "di:discinfo")
            throw new Exception("First element (di:discinfo) missing");

         //WARNING: Important to use namespace
         XmlNamespaceManager nsmgr = new XmlNamespaceManager(currentNode.OwnerDocument.NameTable);
         nsmgr.AddNamespace("di", currentNode.NamespaceURI);

         currentNode = currentNode.SelectSingleNode("di:description", nsmgr);
         if (currentNode == null)
            throw new Exception("Description element missing");


         //Find best thumbnail
         String href = "";
         Int32 bestX = 0;
         Int32 bestY = 0;
         foreach (XmlNode node in currentNode.SelectNodes("di:thumbnail", nsmgr))
         {
            if (node.Attributes.Count > 0)
            {
               // A missing href or size attribute makes the indexer return null and the Value read
               // throw, and the catch then skips that node; an href read before a missing size may
               // already have been kept as the fallback.
               try
               {
                  String tmpHRef = node.Attributes["href"].Value;
                  // The first usable href becomes the fallback, but only while no size has been
                  // accepted yet; the method returns an empty string if no node qualifies.
                  if (String.IsNullOrEmpty(href) && bestX == 0 && bestY == 0)
                     href = tmpHRef;

                  String size = node.Attributes["size"].Value;
                  Int32 pos = size.IndexOf('x');
                  if (pos > 0)
                  {
                     Int32 x = 0;
                     Int32.TryParse(size.Substring(0, pos), out x);

                     Int32 y = 0;
                     Int32.TryParse(size.Substring(pos + 1, size.Length - pos - 1), out y);

                     // Both dimensions must grow. After 640x480, a 1280x720 entry wins, but
                     // 800x400 does not because its height is smaller.
                     if (x > bestX && y > bestY)
                     {
                        bestX = x;
                        bestY = y;
                        href = tmpHRef;
                     }
                  }
               }
               catch { }
            }
         }

         return href;
      }

      public static String GetTitle(String driveLetter)
      {
         return GetTitle(GetXML(StandardLocation(driveLetter)));
      }

      public static void GetInformation(
            String   driveLetter,
         out String  title,
         out String  thumbnailHRef)
      {
         XmlDocument doc = GetXML(StandardLocation(driveLetter));

         title = GetTitle(doc);
         thumbnailHRef = GetThumbnail(doc);
      }
   }
}
