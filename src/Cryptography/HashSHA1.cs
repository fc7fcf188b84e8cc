/*
 * Static helpers that return the SHA-1 digest of a string (taken as UTF-8), a file or a stream, as
 * text through ToHexString, mirroring HashMD5. For streams, ComputeHash consumes everything from
 * the current position to the end.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Cryptography
{
	public static class HashSHA1
	{
		public static string Sum(string input)
		{
			var sha1 = new SHA1CryptoServiceProvider();
			var inputBytes = Encoding.UTF8.GetBytes(input);
			
			inputBytes = sha1.ComputeHash(inputBytes);
			
			return inputBytes.ToHexString();
		}

		public static string Sum(FileInfo file)
		{
			using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
			{
				var sha1 = new SHA1CryptoServiceProvider();
				
				return sha1.ComputeHash(fs).ToHexString();
			}
		}

		public static string Sum(MemoryStream ms)
		{
			var sha1 = new SHA1CryptoServiceProvider();
			
			return sha1.ComputeHash(ms).ToHexString();
		}

		public static string Sum(FileStream fs)
		{
			var sha1 = new SHA1CryptoServiceProvider();
			
			return sha1.ComputeHash(fs).ToHexString();
		}

		public static string Sum(Stream s)
		{
			var sha1 = new SHA1CryptoServiceProvider();
			
			return sha1.ComputeHash(s).ToHexString();
		}
	}
}
