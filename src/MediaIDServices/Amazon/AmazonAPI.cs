/*
 * Wraps the video lookups behind one object that owns an AmazonConnection. Search and GetInfo pass
 * that connection's ID, key, associate tag and both timeouts to AmazonVideoTool, then turn the
 * returned bytes into AmazonDisc objects through AmazonDisc.ReadDiscs. GetJpeg passes only the two
 * timeouts. The settings are read again at each call, so replacing or editing the connection
 * affects every later request.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   public class AmazonAPI
   {
      public AmazonConnection AmazonConnection
      {
         get
         {
            // A null assigned through the setter, including one passed to the constructor that
            // takes a connection, is replaced here by a default AmazonConnection on the next read,
            // so callers never get null back.
            if (_amazonConnection == null)
               _amazonConnection = new AmazonConnection();
            return _amazonConnection;
         }
         set
         {
            _amazonConnection = value;
         }
      }
      private AmazonConnection _amazonConnection = new AmazonConnection();

      public AmazonAPI()
      { }

      public AmazonAPI(AmazonConnection amazonConnection)
      {
         this.AmazonConnection = amazonConnection;
      }

      public AmazonAPI(String    webSvcID,
                       String    webSvcKey,
                       String    associateTag,
                       Int32     connectTimeout,
                       Int32     readTimeout)
      {
         // The connection constructor sends each value through its property setters, so empty
         // strings or non-positive timeouts given here become that connection's defaults.
         this.AmazonConnection = new AmazonConnection(webSvcID, webSvcKey, associateTag, connectTimeout, readTimeout);
      }

      public List<AmazonDisc> Search(String title, Boolean isBluRay, AmazonDataSource source = AmazonDataSource.US)
      {
         Byte[]          data;

         data = AmazonVideoTool.FetchVideoInformation_ByTitle(title,
                                                        isBluRay,
                                                        source,
                                                        this.AmazonConnection.WebSvcID,
                                                        this.AmazonConnection.WebSvcKey,
                                                        this.AmazonConnection.AssociateTag,
                                                        this.AmazonConnection.ConnectTimeout,
                                                        this.AmazonConnection.ReadTimeout);
         return AmazonDisc.ReadDiscs(data);
      }

      public AmazonDisc GetInfo(String asin, AmazonDataSource source = AmazonDataSource.US)
      {
         Byte[]          data;

         data = AmazonVideoTool.FetchVideoInformation_ByASIN(asin,
                                                       source,
                                                       this.AmazonConnection.WebSvcID,
                                                       this.AmazonConnection.WebSvcKey,
                                                       this.AmazonConnection.AssociateTag,
                                                       this.AmazonConnection.ConnectTimeout,
                                                       this.AmazonConnection.ReadTimeout);

         // A null or empty list from ReadDiscs gives a null result; otherwise only the first disc
         // in the list is returned and the rest are dropped.
         List<AmazonDisc> discs = AmazonDisc.ReadDiscs(data);
         if (discs != null && discs.Count > 0)
            return discs[0];
         else
            return null;
      }

      public MemoryStream GetJpeg(String url)
      {
         return AmazonVideoTool.FetchArt_AsJPeg(url, this.AmazonConnection.ConnectTimeout, this.AmazonConnection.ReadTimeout);
      }
   }
}
