/*
 * Converts data to and from Base64 text in fixed chunks, reporting progress through Base after
 * each chunk. The stream overloads do the work. The FileInfo overloads open the source for
 * reading, create or overwrite the target, and call the stream versions. The string and byte-array
 * overloads wrap their data in MemoryStreams and do the same. Encoded output is ASCII bytes with
 * no line breaks.
 */
using System;
using System.IO;
using System.Text;
using Alvotor.Utilities.Extensions;

namespace Alvotor.Utilities.Cryptography
{
	public class CoderBase64 : Base
	{
		public void Encode(Stream clearStream, Stream cypherStream)
		{
			if (clearStream == null)
			{
				throw new ArgumentNullException("clearStream");
			}

			if (cypherStream == null)
			{
				throw new ArgumentNullException("cypherStream");
			}

			// 3072 is a multiple of 3, so each full chunk encodes to exactly 4096 characters with
			// no '=' padding. Only the final chunk can end in padding, so the pieces join into the
			// same text as encoding everything at once.
			var readBuffer = new byte[3072];
			var read = 0;

			while ((read = clearStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
			{
				var writeBuffer = Encoding.ASCII.GetBytes(Convert.ToBase64String(readBuffer, 0, read, Base64FormattingOptions.None));

				cypherStream.Write(writeBuffer, 0, writeBuffer.Length);

				HandleProgress(clearStream.Position, clearStream.Length);
			}
		}

		public void Decode(Stream cypherStream, Stream clearStream)
		{
			if (cypherStream == null)
			{
				throw new ArgumentNullException("cypherStream");
			}

			if (clearStream == null)
			{
				throw new ArgumentNullException("clearStream");
			}	

			// 4096 is a multiple of 4, so each full chunk holds whole four-character Base64 groups
			// and decodes on its own.
			var readBuffer = new byte[4096];
			var read = 0;

			while ((read = cypherStream.Read(readBuffer, 0, readBuffer.Length)) > 0)
			{
				var writeBuffer = Convert.FromBase64String(Encoding.ASCII.GetString(readBuffer, 0, read));

				clearStream.Write(writeBuffer, 0, writeBuffer.Length);

				HandleProgress(cypherStream.Position, cypherStream.Length);
			}
		}

		public void Encode(FileInfo clearFile, FileInfo cypherFile)
		{
			if (clearFile == null)
			{
				throw new ArgumentNullException ("clearFile");
			}
			// A missing source file is reported as ArgumentNullException, with the message passed
			// as the parameter name.
			if (!clearFile.ReallyExists()) 
			{
				throw new ArgumentNullException ("clearFile not found");
			}

			if (cypherFile == null)
			{
				throw new ArgumentNullException ("cypherFile");
			}

			using (var clearStream = new FileStream(clearFile.FullName, FileMode.Open, FileAccess.Read))
			using(var cypherStream = new FileStream(cypherFile.FullName, FileMode.Create, FileAccess.Write)) 
			{
				Encode(clearStream, cypherStream);
			}
		}

		public void Decode(FileInfo cypherFile, FileInfo clearFile)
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
				Decode(cypherStream, clearStream);
			}
		}

		public byte[] Encode(string clearText, Encoding encoding)
		{
			if (string.IsNullOrEmpty(clearText))
			{
				// Null or empty text yields an empty array without raising any progress or cancel
				// events.
				return new byte[0];
			}

			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}

			var clearStream = new MemoryStream(encoding.GetBytes(clearText));
			var cypherStream = new MemoryStream();

			Encode(clearStream, cypherStream);

			cypherStream.Position = 0;
			return cypherStream.ToArray();
		}

		public byte[] Encode(string clearText)
		{
			return Encode(clearText, Encoding.UTF8);
		}

		public string Decode(byte[] cypherText, Encoding encoding)
		{
			if (cypherText == null || cypherText.Length == 0)
			{
				return "";
			}

			if (encoding == null)
			{
				encoding = Encoding.UTF8;
			}

			var cypherStream = new MemoryStream(cypherText);
			var clearStream = new MemoryStream();

			Decode(cypherStream, clearStream);

			clearStream.Position = 0;
			return encoding.GetString(clearStream.ToArray());
		}

		public string Decode(byte[] cypherText)
		{
			return Decode(cypherText, Encoding.UTF8);
		}

	}
}
