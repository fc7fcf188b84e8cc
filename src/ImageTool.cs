using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Alvotor.Utilities
{
    public static class ImageTool
    {
        /// <summary>
        /// Writes the image as JPEG through the JPEG codec, quality from 0 to 100.
        /// </summary>
        public static void WriteJpeg(Stream stream, Image image, long quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                image.Save(stream, codec, parameters);
            }
        }
    }
}
