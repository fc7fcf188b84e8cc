/*
 * Converts AmazonDataSource values to host names, integers and names, and parses them back from
 * strings and integers, with US as the fallback region.
 */
using System;

using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.MediaIDServices.Amazon
{
   public static class AmazonDataSourceHelper
   {
      public static String ToAddress(AmazonDataSource source)
      {
         switch (source)
         {
            case AmazonDataSource.US:
               return "ecs.amazonaws.com";

            case AmazonDataSource.JP:
               return "ecs.amazonaws.jp";

            case AmazonDataSource.UK:
               return "ecs.amazonaws.co.uk";

            case AmazonDataSource.DE:
               return "ecs.amazonaws.de";

            case AmazonDataSource.FR:
               return "ecs.amazonaws.fr";

            case AmazonDataSource.CA:
               return "ecs.amazonaws.ca";

            // Any value outside the six listed cases, such as an arbitrary number cast to the
            // enum, gets the US host.
            default:
               return "ecs.amazonaws.com";
         }
      }

      public static AmazonDataSource Parse(String source)
      {
         return source.TryParse<AmazonDataSource>(AmazonDataSource.US, true);
      }

      public static AmazonDataSource Parse(Int32 source)
      {
         // IsDefined checks the exact number, so an undefined value such as 99 returns US rather
         // than an unnamed enum value.
         if (Enum.IsDefined(typeof(AmazonDataSource), source))
            return (AmazonDataSource)source;
         else
            return AmazonDataSource.US;
      }

      public static Int32 ToInteger(AmazonDataSource source)
      {
         return (Int32)source;
      }

      public static String ToString(AmazonDataSource source)
      {
         // GetName returns null for a value that has no name in the enum.
         return Enum.GetName(typeof(AmazonDataSource), source);
      }
   }
}
