/*
 * Static helpers that return the MD5 digest of a string (taken as UTF-8), a file or a stream, as
 * text through ToHexString. The three stream overloads behave the same: ComputeHash reads from the
 * stream's current position to its end.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Cryptography
{
	public static class HashMD5
	{
		public static string Sum(string input)
		{
			var md5 = new MD5CryptoServiceProvider();
			var inputBytes = Encoding.UTF8.GetBytes(input);
			
			inputBytes = md5.ComputeHash(inputBytes);
			
			return inputBytes.ToHexString();
		}

		public static string Sum(FileInfo file)
		{
			// The file is opened read-only and closed once it has been hashed.
			using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
			{
				var md5 = new MD5CryptoServiceProvider();
				
				return md5.ComputeHash(fs).ToHexString();
			}
		}

		public static string Sum(MemoryStream ms)
		{
			var md5 = new MD5CryptoServiceProvider();
			
			return md5.ComputeHash(ms).ToHexString();
		}

		public static string Sum(FileStream fs)
		{
			var md5 = new MD5CryptoServiceProvider();
			
			return md5.ComputeHash(fs).ToHexString();
		}

		public static string Sum(Stream s)
		{
			var md5 = new MD5CryptoServiceProvider();
			
			return md5.ComputeHash(s).ToHexString();
		}
	}
}
