using System.IO;

namespace BRAROZO.X4D.Imaging
{
    internal static partial class JpegIO
    {
        /// <summary>
        /// JPEG of the image with the parameters' quality; null parameters mean the defaults. A
        /// bilevel image is written as grey.
        /// </summary>
        internal static unsafe CharBuffer ImageToJpegBuffer(CIImageData* image, JpegParams jpegPar)
        {
            return new CharBuffer(CIJPegIO.Write(image, (jpegPar ?? new JpegParams()).Quality));
        }

        internal static unsafe void ImageToJpegFile(CIImageData* image, string filePath, JpegParams jpegPar)
        {
            using (CharBuffer buffer = ImageToJpegBuffer(image, jpegPar))
                File.WriteAllBytes(filePath, buffer.CopyArray());
        }
    }
}
