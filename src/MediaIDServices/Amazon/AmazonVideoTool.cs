using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Alvotor.Utilities.MediaIDServices.TheMovieDB;

namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   /// <summary>
   /// Signed REST requests to the Product Advertising API. The replies come back as raw bytes for
   /// AmazonDisc.ReadDiscs.
   /// </summary>
   public static class AmazonVideoTool
   {
      public static Byte[] FetchVideoInformation_ByTitle(
            String   title,
            Boolean  isBluRay,
            AmazonDataSource source,
            String   webSvcID,
            String   webSvcKey,
            String   associateTag,
            Int32    connectTimeout,
            Int32    readTimeout)
      {
         if (String.IsNullOrEmpty(title))
            throw new ArgumentNullException("title");

         SortedDictionary<String, String> parameters = new SortedDictionary<String, String>(StringComparer.Ordinal);
         parameters["Operation"] = "ItemSearch";
         parameters["SearchIndex"] = "DVD";
         parameters["Title"] = title;
         // The DVD index holds both formats; the Keywords parameter narrows it to one of them.
         parameters["Keywords"] = isBluRay ? "Blu-ray" : "DVD";
         return Fetch(parameters, source, webSvcID, webSvcKey, associateTag, connectTimeout, readTimeout);
      }

      public static Byte[] FetchVideoInformation_ByASIN(
            String   asin,
            AmazonDataSource source,
            String   webSvcID,
            String   webSvcKey,
            String   associateTag,
            Int32    connectTimeout,
            Int32    readTimeout)
      {
         if (String.IsNullOrEmpty(asin))
            throw new ArgumentNullException("asin");

         SortedDictionary<String, String> parameters = new SortedDictionary<String, String>(StringComparer.Ordinal);
         parameters["Operation"] = "ItemLookup";
         parameters["ItemId"] = asin;
         return Fetch(parameters, source, webSvcID, webSvcKey, associateTag, connectTimeout, readTimeout);
      }

      public static MemoryStream FetchArt_AsJPeg(String url, Int32 connectTimeout, Int32 readTimeout)
      {
         return TmdbTool.FetchArt_AsJPeg(url, connectTimeout, readTimeout);
      }

      /// <summary>
      /// Adds the common parameters, signs the sorted query with HMAC-SHA256 over
      /// "GET\n{host}\n/onca/xml\n{query}" and downloads the reply.
      /// </summary>
      private static Byte[] Fetch(
            SortedDictionary<String, String> parameters,
            AmazonDataSource source,
            String   webSvcID,
            String   webSvcKey,
            String   associateTag,
            Int32    connectTimeout,
            Int32    readTimeout)
      {
         String host = AmazonDataSourceHelper.ToAddress(source);
         parameters["Service"] = "AWSECommerceService";
         parameters["ResponseGroup"] = "Medium";
         parameters["AWSAccessKeyId"] = webSvcID;
         parameters["AssociateTag"] = associateTag;
         parameters["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

         String query = String.Join("&", parameters.Select(p => PercentEncode(p.Key) + "=" + PercentEncode(p.Value)));
         using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(webSvcKey)))
         {
            String signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("GET\n" + host + "\n/onca/xml\n" + query)));
            query += "&Signature=" + PercentEncode(signature);
         }

         return TmdbTool.FetchArt_AsStream("http://" + host + "/onca/xml?" + query, connectTimeout, readTimeout).ToArray();
      }

      /// <summary>
      /// RFC 3986: only letters, digits and "-_.~" stay as they are.
      /// </summary>
      private static String PercentEncode(String value)
      {
         StringBuilder encoded = new StringBuilder();
         foreach (Byte b in Encoding.UTF8.GetBytes(value ?? ""))
         {
            if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.' || b == '~')
               encoded.Append((Char)b);
            else
               encoded.Append('%').Append(b.ToString("X2"));
         }
         return encoded.ToString();
      }
   }
}
