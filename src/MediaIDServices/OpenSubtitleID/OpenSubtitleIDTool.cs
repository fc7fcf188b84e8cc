/*
 * Computes a 64-bit file fingerprint and renders it as 16 lowercase hex digits. The fingerprint
 * starts from the file length, then adds the first and last 64 KiB of the file read as 8-byte
 * integers. The public overload opens the file and passes the stream to the private summing
 * overload, then formats the resulting bytes with ToHexadecimal.
 */
#region Using Statements
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Security.Cryptography;
using System.Text;
#endregion

namespace Alvotor.Utilities.MediaIDServices.OpenSubtitleID
{
    public class OpenSubtitleIDTool
    {
        #region Open Subtitle ID
        /// <summary>
        /// Excellent hashing routine from OpenSubtitles.com. Read more about it here:
        /// http://trac.opensubtitles.org/projects/opensubtitles/wiki/HashSourceCodes#CSharp
        /// </summary>
        private static byte[] ComputeMovieHash(Stream input)
        {
            // The running sum starts at the file length, so two files with the same head and tail
            // but different sizes give different hashes; in C#'s default unchecked context the
            // additions wrap on overflow.
            long lhash;
            long streamsize = input.Length;
            lhash = streamsize;
            
            long i = 0;
            byte[] buffer = new byte[sizeof(Int64)];
            // 8192 reads of 8 bytes cover 65536 bytes; each chunk is taken as an Int64 in the
            // machine's byte order.
            while (i < 8192 && input.Read(buffer, 0, sizeof(Int64)) > 0)
            {
                i++;
                lhash += BitConverter.ToInt64(buffer, 0);
            }
            
            // Example: a 100000-byte file restarts at 34464, so bytes 34464 to 65535 are added
            // twice; a file under 64 KiB restarts at 0 and is summed twice in full.
            input.Position = Math.Max(0, streamsize - 65536);
            i = 0;
            while (i < 8192 && input.Read(buffer, 0, sizeof(Int64)) > 0)
            {
                i++;
                lhash += BitConverter.ToInt64(buffer, 0);
            }
            input.Close();
            
            byte[] result = BitConverter.GetBytes(lhash);
            // Reversing puts the most significant byte first on a little-endian machine, so the
            // hex string reads as the number's digits.
            Array.Reverse(result);
            return result;
        }
        
        private static String ToHexadecimal(byte[] bytes)
        {
            StringBuilder hexBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // "x2" gives two lowercase digits per byte, so the 8 hash bytes become 16
                // characters.
                hexBuilder.Append(bytes[i].ToString("x2"));
            }
            return hexBuilder.ToString();
        }
        
        /// <summary>
        /// Calculate the OpenSubtitle ID Hash.
        /// </summary>
        public static String ComputeMovieHash(FileInfo file)
        {
            if (file == null) {
                throw new ArgumentNullException ("file");
            }

            byte[] hash;
            using (Stream input = File.OpenRead(file.FullName))
            {
                hash = ComputeMovieHash(input);
            }
            return ToHexadecimal(hash);
        } 
        #endregion Open Subtitle ID

    }
}
