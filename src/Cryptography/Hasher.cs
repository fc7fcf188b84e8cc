/*
 * Computes a hex digest of a stream with the algorithm chosen at construction. The data is fed in
 * 10240-byte chunks so Base can report progress and a handler can cancel mid-way. The file and
 * string overloads open or wrap their data and pass it to the stream version.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Cryptography
{
	public enum CryptographicHashFunction
	{
		MD5,
		RIPEMD160,
		SHA1,
		SHA256,
		SHA384,
		SHA512
	}

	public class Hasher : Base
	{
		private CryptographicHashFunction _hashFunction;
		public CryptographicHashFunction HashFunction
		{
			get { return _hashFunction; }
			private set { _hashFunction = value; }
		}

		public Hasher (CryptographicHashFunction hashFunction)
		{
			HashFunction = hashFunction;
		}

		public string Hash(Stream clearStream)
		{
			if (clearStream == null)
			{
				throw new ArgumentNullException("clearStream");
			}

			HashAlgorithm provider = null;

			switch (HashFunction)
			{
				case CryptographicHashFunction.MD5:
					provider = new MD5CryptoServiceProvider();
					break;
				case CryptographicHashFunction.RIPEMD160:
					provider = new RIPEMD160Managed();
					break;
				case CryptographicHashFunction.SHA1:
					provider = new SHA1CryptoServiceProvider();
					break;
				case CryptographicHashFunction.SHA256:
					provider = new SHA256CryptoServiceProvider();
					break;
				case CryptographicHashFunction.SHA384:
					provider = new SHA384CryptoServiceProvider();
					break;
				case CryptographicHashFunction.SHA512:
					provider = new SHA512CryptoServiceProvider();
					break;
			}

			using (provider)
			{
				var readBuffer = new byte[10240];
				// Reads one chunk ahead so the loop knows which chunk is last and sends it to
				// TransformFinalBlock. An empty stream runs the loop once with a zero count,
				// giving the digest of empty input.
				var read = clearStream.Read(readBuffer, 0, readBuffer.Length);

				do
				{
					var inputBytesCount = read;
					var inputBytes = readBuffer;

					// A fresh buffer is needed because inputBytes still refers to the previous
					// one, which is hashed after this read.
					readBuffer = new byte[10240];
					read = clearStream.Read(readBuffer, 0, readBuffer.Length);

					if (read == 0)
					{
						provider.TransformFinalBlock(inputBytes, 0, inputBytesCount);
					}
					else
					{
						provider.TransformBlock(inputBytes, 0, inputBytesCount, inputBytes, 0);
					}

					HandleProgress(clearStream.Position, clearStream.Length);
				} while (read != 0);

				// Hash is filled only by TransformFinalBlock, which the loop always reaches before
				// it exits.
				return provider.Hash.ToHexString();
			}
		}

		public string Hash(FileInfo clearFile)
		{
			if (clearFile == null)
			{
				throw new ArgumentNullException ("clearFile");
			}
			if (!clearFile.ReallyExists()) 
			{
				throw new ArgumentNullException ("clearFile not found");
			}

			using (var clearStream = new FileStream(clearFile.FullName, FileMode.Open, FileAccess.Read))
			{
				return Hash(clearStream);
			}
		}

		public string Hash(string clearText, Encoding encoding)
		{
			if (string.IsNullOrEmpty(clearText))
			{
				// Empty text returns an empty string rather than the digest of zero bytes.
				return "";
			}

			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}

			var clearStream = new MemoryStream(encoding.GetBytes(clearText));

			return Hash(clearStream);
		}

		public string Hash(string clearText)
		{
			return Hash(clearText, Encoding.UTF8);
		}	
	}
}
