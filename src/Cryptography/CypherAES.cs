/*
 * Encrypts and decrypts streams, files, strings and byte arrays with RijndaelManaged, moving one
 * block per chunk and reporting progress through Base. The constructor fills the allowed key and
 * block sizes and picks the largest of each. The key comes from a hex string or a pass phrase, and
 * the IV from a hex string. Both are sized from the current KeySize and BlockSize, so set the
 * sizes first. Encryption pads with ANSI X9.23, and decryption strips that padding itself using
 * the last decrypted byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Cryptography
{
	public class CypherAES : Base
	{
		private SortedSet<int> _keySizes = new SortedSet<int>();
		public SortedSet<int> KeySizes { get { return _keySizes; } }

		private int _keySize;
		public int KeySize
		{
			get { return _keySize; }
			// A value not in KeySizes is ignored silently, and the previous size stays.
			set{ if(_keySizes.Contains(value)) _keySize = value; }
		}

		public int KeySizeInBytes {get {return _keySize/8;}}

		private byte[] _key = new byte[0];
		public byte[] Key
		{
			get { return _key; }
			private set { _key = value; }
		}

		public void SetKeyFromHexString(string hex)
		{
			if (string.IsNullOrWhiteSpace(hex))
			{
				hex = "0";
			}

			// Left-pads with '0' to two hex digits per key byte. Example: a 128-bit key needs 32
			// digits, so "abc" becomes 29 zeros followed by abc. Longer input goes through
			// SafeSubstring at that same length.
			while (hex.Length < KeySizeInBytes*2)
			{
				hex = "0" + hex;
			}

			hex = hex.SafeSubstring(0, KeySizeInBytes*2);

			Key = hex.GetBytesFromHex ();
		}

		private string _passPhrase = string.Empty;
		public string PassPhrase
		{
			get { return _passPhrase; }
			// The key is derived here from the current KeySize. Changing KeySize later leaves Key
			// at its old length until the phrase or hex is set again.
			set
			{
				_passPhrase = value;
			
				if (string.IsNullOrWhiteSpace (_passPhrase))
				{
					Key = new byte[0];
				}
				else
				{
					var keyHex = "";

					// Repeats the MD5 hex digest of the phrase until the string has at least
					// KeySizeInBytes*2 characters.
					while (keyHex.Length < KeySizeInBytes*2)
					{
						keyHex += HashMD5.Sum (PassPhrase);
					}

					keyHex = keyHex.SafeSubstring(0, KeySizeInBytes*2);

					Key = keyHex.GetBytesFromHex ();
				}
			}
		}

		private SortedSet<int> _blockSizes = new SortedSet<int>();
		public SortedSet<int> BlockSizes { get { return _blockSizes; } }

		private int _blockSize;
		public int BlockSize
		{
			get { return _blockSize; }
			set{ if(_blockSizes.Contains(value)) _blockSize = value; }
		}

		public int BlockSizeInBytes {get {return _blockSize/8;}}

		private byte[] _initializationVector = new byte[0];
		public byte[] IV
		{
			get { return _initializationVector; }
			private set { _initializationVector = value; }
		}

		public void SetIVFromHexString(string hex)
		{
			if (string.IsNullOrWhiteSpace(hex))
			{
				hex = "0";
			}

			while (hex.Length < BlockSizeInBytes*2)
			{
				hex = "0" + hex;
			}

			hex = hex.SafeSubstring(0, BlockSizeInBytes*2);

			IV = hex.GetBytesFromHex ();
		}

		private CipherMode _mode = CipherMode.CBC;
		public CipherMode Mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
			}
		}

		public CypherAES()
		{
			using (var csp = new RijndaelManaged())
			{
				if (csp.LegalKeySizes.Count () <= 0)
				{
					throw new Exception ("No key sizes for algorythm!");
				}

				// Only the first LegalKeySizes entry is used. For example, a range of 128 to 256
				// with step 64 yields {128, 192, 256}, and Last() selects 256.
				var keySizesMin = csp.LegalKeySizes[0].MinSize;
				var keySizesMax = csp.LegalKeySizes[0].MaxSize;
				var keySizesDelta = csp.LegalKeySizes[0].SkipSize;

				_keySizes = new SortedSet<int>();
				for (int i=keySizesMin; i<=keySizesMax; i=i+keySizesDelta)
				{
					_keySizes.Add (i);
				}
				KeySize = _keySizes.Last();

				if (csp.LegalBlockSizes.Count () <= 0)
				{
					throw new Exception ("No block sizes for algorythm!");
				}

				var blockSizesMin = csp.LegalBlockSizes[0].MinSize;
				var blockSizesMax = csp.LegalBlockSizes[0].MaxSize;
				var blockSizesDelta = csp.LegalBlockSizes[0].SkipSize;

				_blockSizes = new SortedSet<int>();
				for (int i=blockSizesMin; i<=blockSizesMax; i=i+blockSizesDelta)
				{
					_blockSizes.Add (i);
				}
				BlockSize = _blockSizes.Last();

			}

			// Gives IV the length of a full block even if the caller never sets one.
			SetIVFromHexString(null);
		}
		
		public void Encrypt(Stream clearStream, Stream cypherStream)
		{
			if (clearStream == null)
			{
				throw new ArgumentNullException("clearStream");
			}

			if (cypherStream == null)
			{
				throw new ArgumentNullException("cypherStream");
			}
			
			using (var RMCrypto = new RijndaelManaged())
			{
				RMCrypto.Mode = Mode;
				RMCrypto.BlockSize = BlockSize;
				RMCrypto.KeySize = KeySize;
				RMCrypto.IV = IV;
				RMCrypto.Key = Key;
				// ANSI X9.23 always adds between one byte and a full block of padding and ends it
				// with the pad count; Decrypt relies on that final byte.
				RMCrypto.Padding = PaddingMode.ANSIX923;
				
				var ict = RMCrypto.CreateEncryptor(RMCrypto.Key, RMCrypto.IV);
				
				using (var cs2 = new CryptoStream(cypherStream, ict, CryptoStreamMode.Write))
				{
					// Chunks are one block long only to pace progress reports. The CryptoStream
					// buffers data across chunk boundaries.
					var byteArray = new byte[BlockSizeInBytes];
					while (clearStream.Position < clearStream.Length)
					{
						var read = clearStream.Read(byteArray, 0, BlockSizeInBytes);

						cs2.Write(byteArray, 0, read);

						HandleProgress(clearStream.Position, clearStream.Length);
					}

					cs2.FlushFinalBlock();
				}
			}
		}
		
		public void Decrypt (Stream cypherStream, Stream clearStream)
		{
			if (cypherStream == null)
			{
				throw new ArgumentNullException ("cypherStream");
			}
			if (clearStream == null)
			{
				throw new ArgumentNullException ("clearStream");
			}

			using (var RMCrypto = new RijndaelManaged())
			{
				RMCrypto.Mode = Mode;
				RMCrypto.BlockSize = BlockSize;
				RMCrypto.KeySize = KeySize;
				RMCrypto.IV = IV;
				RMCrypto.Key = Key;
				// With no padding mode, the padding bytes are written into clearStream and trimmed
				// after the loop.
				RMCrypto.Padding = PaddingMode.None;
				
				var ict = RMCrypto.CreateDecryptor(RMCrypto.Key, RMCrypto.IV);
				byte lastByte = 0;
				
				using (var cs2 = new CryptoStream(cypherStream, ict, CryptoStreamMode.Read))
				{
					var byteArray = new byte[BlockSizeInBytes];
					while (cypherStream.Position < cypherStream.Length)
					{
						var read = cs2.Read (byteArray, 0, BlockSizeInBytes);
						
						clearStream.Write (byteArray, 0, read);
						HandleProgress(cypherStream.Position, cypherStream.Length);

						if (read > 0)
						{
							// Remembers the final decrypted byte, which under ANSI X9.23 is the
							// number of padding bytes.
							lastByte = byteArray[read-1];
						}
					}

					cs2.FlushFinalBlock ();
				}
				
				// Cuts the padding off the end, so clearStream must support SetLength. Example: 40
				// clear bytes with 32-byte blocks encrypt to 64 bytes ending in 24, and 64 − 24 =
				// 40.
				clearStream.SetLength (clearStream.Length - lastByte);
			}
		}

		public void Encrypt(FileInfo clearFile, FileInfo cypherFile)
		{
			if (clearFile == null)
			{
				throw new ArgumentNullException ("clearFile");
			}
			if (!clearFile.ReallyExists()) 
			{
				throw new ArgumentNullException ("clearFile not found");
			}

			if (cypherFile == null)
			{
				throw new ArgumentNullException ("cypherFile");
			}

			// The target file is created or overwritten before any encryption starts.
			using (var clearStream = new FileStream(clearFile.FullName, FileMode.Open, FileAccess.Read))
			using(var cypherStream = new FileStream(cypherFile.FullName, FileMode.Create, FileAccess.Write)) 
			{
				Encrypt(clearStream, cypherStream);
			}
		}

		public void Decrypt(FileInfo cypherFile, FileInfo clearFile)
		{
			if (cypherFile == null)
			{
				throw new ArgumentNullException ("cypherFile");
			}
			if (!cypherFile.ReallyExists()) {
				throw new ArgumentNullException ("cypherFile not found");
			}

			if (clearFile == null)
			{
				throw new ArgumentNullException ("clearFile");
			}	

			using (var cypherStream = new FileStream(cypherFile.FullName, FileMode.Open, FileAccess.Read))
			using(var clearStream = new FileStream(clearFile.FullName, FileMode.Create, FileAccess.Write)) 
			{
				Decrypt(cypherStream, clearStream);
			}
		}

		public byte[] Encrypt(string clearText, Encoding encoding)
		{
			if (string.IsNullOrEmpty(clearText))
			{
				return new byte[0];
			}

			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}

			var clearStream = new MemoryStream(encoding.GetBytes(clearText));
			var cypherStream = new MemoryStream();

			Encrypt(clearStream, cypherStream);

			// Encrypt closes the stream; ToArray still works on a closed MemoryStream.
			return cypherStream.ToArray();
		}

		public byte[] Encrypt(string clearText)
		{
			return Encrypt(clearText, Encoding.UTF8);
		}

		public string Decrypt(byte[] cypherText, Encoding encoding)
		{
			if (cypherText == null || cypherText.Length == 0)
			{
				// Null or empty input gives an empty string without running the decryptor.
				return "";
			}

			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}

			var cypherStream = new MemoryStream(cypherText);
			var clearStream = new MemoryStream();

			Decrypt(cypherStream, clearStream);

			clearStream.Position = 0;
			return encoding.GetString(clearStream.ToArray());
		}

		public string Decrypt(byte[] cypherText)
		{
			return Decrypt(cypherText, Encoding.UTF8);
		}
	}
}
