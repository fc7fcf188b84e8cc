/*
 * Holds the web service ID, key, associate tag and two timeouts that AmazonAPI reads at each
 * request, and is marked for both data-contract and configuration serialization. Each property
 * setter replaces an empty string or a non-positive number with the same default its backing field
 * starts with. As a result, a read never returns an empty string or a timeout below 1, whether the
 * value came from a constructor, a caller or a deserializer that writes through the properties.
 */
using System;

using System.Runtime.Serialization;
using Alvotor.Utilities.ConfigurationSerializer;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   [DataContract(Name = @"AmazonConnection", Namespace = "http://schemas.vendor.example/2011")]
   [RobustConfigurationContract(Name = @"AmazonConnection", Namespace = "http://schemas.vendor.example/2011")]
   public class AmazonConnection
   {
      [DataMember]
      [RobustConfigurationMember]
      public String WebSvcID
      {
         get
         {
            return _webSvcID;
         }
         set
         {
            _webSvcID = value;
            // Null and empty both fall back to the default string, while whitespace-only text is
            // kept exactly as given.
            if (String.IsNullOrEmpty(_webSvcID))
               _webSvcID = "YOUR_AWS_ACCESS_KEY_ID";
         }
      }
      private String _webSvcID = "YOUR_AWS_ACCESS_KEY_ID";
      
      [DataMember]
      [RobustConfigurationMember]
      public String WebSvcKey
      {
         get
         {
            return _webSvcKey;
         }
         set
         {
            _webSvcKey = value;
            if (String.IsNullOrEmpty(_webSvcKey))
               _webSvcKey = "YOUR_AWS_SECRET_KEY";
         }
      }
      private String _webSvcKey = "YOUR_AWS_SECRET_KEY";
      
      [DataMember]
      [RobustConfigurationMember]
      public String AssociateTag
      {
         get
         {
            return _associateTag;
         }
         set
         {
            _associateTag = value;
            if (String.IsNullOrEmpty(_associateTag))
               _associateTag = "YOUR_ASSOCIATE_TAG";
         }
      }
      private String _associateTag = "YOUR_ASSOCIATE_TAG";

      [DataMember]
      [RobustConfigurationMember]
      public Int32 ConnectTimeout
      {
         get
         {
            return _connectTimeout;
         }
         set
         {
            _connectTimeout = value;
            // Example: 0 or -5 becomes 60000, while 1 is kept as it is; ReadTimeout below follows
            // the same rule with 300000.
            if (_connectTimeout <= 0)
               _connectTimeout = 60000;
         }
      }
      private Int32 _connectTimeout = 60000;

      [DataMember]
      [RobustConfigurationMember]
      public Int32 ReadTimeout
      {
         get
         {
            return _readTimeout;
         }
         set
         {
            _readTimeout = value;
            if (_readTimeout <= 0)
               _readTimeout = 300000;
         }
      }
      private Int32 _readTimeout = 300000;

      public AmazonConnection()
      { }

      public AmazonConnection(
            String   webSvcID,
            String   webSvcKey,
            String   associateTag,
            Int32    connectTimeout,
            Int32    readTimeout)
      {
         // These assignments go through the property setters rather than the fields, so the
         // fallback rules apply to constructor arguments as well.
         this.WebSvcID = webSvcID;
         this.WebSvcKey = webSvcKey;
         this.AssociateTag = associateTag;
         this.ConnectTimeout = connectTimeout;
         this.ReadTimeout = readTimeout;
      }
   }
}
