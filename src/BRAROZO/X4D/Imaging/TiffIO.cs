using System;
using System.Runtime.InteropServices;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Helper Class for Tiffs
    /// </summary>
    internal static partial class TiffIO
    {
        #region Type Identification
        /// <summary>
        /// Get Type
        /// </summary>
        /// <param name="buffer">Image Buffer</param>
        /// <returns>Image Type</returns>
        internal static unsafe ImageType TiffType(CharBuffer buffer)
        {
            // Native Function eTiffType
            CITiffIO.ETiffType typeNative = CITiffIO.TiffType(CharBuffer.GetNative(buffer));
            // Binary, grey and colour are mapped; every other native result falls through to
            // ImageNone, so callers must test for it instead of catching an error.
            switch (typeNative)
            {
                case CITiffIO.ETiffType.TIFF_BINARY:
                    return ImageType.ImageBin;
                case CITiffIO.ETiffType.TIFF_GREY:
                    return ImageType.ImageGrey;
                case CITiffIO.ETiffType.TIFF_COLOR:
                    return ImageType.ImageColor;
                default:
                    return ImageType.ImageNone;
            }
        }

        /// <summary>
        /// Is Buffer Tiff-Data
        /// </summary>
        /// <param name="buffer">Image Buffer</param>
        /// <returns>True: Buffer is Tiff-Data</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool IsTiff(CharBuffer buffer)
        {
            // Native Function IsTiff
            return CITiffIO.IsTiff(CharBuffer.GetNative(buffer));
        }
        #endregion

        #region Image to Tiff File
        /// <summary>
        /// Writes a Image as Tiff-File
        /// </summary>
        /// <param name="imageColor">Color Image</param>
        /// <param name="filePath">Destination file path</param>
        internal static unsafe void ImageToTiffFile(CIImageColour* imageColor, String filePath)
        {
            // Colour images default to ZLIB; -1 is passed as quality because no quality is chosen
            // here.
            TiffIO.ImageToTiffFile(imageColor, filePath, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Writes a Image as Tiff-File
        /// </summary>
        /// <param name="imageGrey">Gray Image</param>
        /// <param name="filePath">Destination file path</param>
        internal static unsafe void ImageToTiffFile(CIImageGrey* imageGrey, String filePath)
        {
            // Grey images use the same ZLIB default and -1 quality as colour.
            TiffIO.ImageToTiffFile(imageGrey, filePath, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Writes a Image as Tiff-File
        /// </summary>
        /// <param name="image">Binary Image</param>
        /// <param name="filePath">Destination file path</param>
        internal static unsafe void ImageToTiffFile(CIImage* image, String filePath)
        {
            // Bilevel images default to CCITT Group 4 rather than ZLIB; the format list keeps the
            // Bin-prefixed formats apart from the colour and grey ones.
            TiffIO.ImageToTiffFile(image, filePath, CompressionFormat.BinCCITTFax4, -1);
        }
        #endregion

        #region Append Image to Tiff
        /// <summary>
        /// Appends Image to Tiff
        /// </summary>
        /// <param name="imageColor">Color Image</param>
        /// <param name="tiff">Tiff-Handle</param>
        /// <param name="compressionFormat">Compression Format</param>
        /// <param name="comprQuality">Compression Quality(for images)</param>
        internal static unsafe void AppendImageToTiff(CIImageColour* imageColor, CITiffHandle* tiff, CompressionFormat compressionFormat, int comprQuality)
        {
            // Get native Compression Format
            CITiffIO.ETiffCompression comprFormatNative = NativeMethods.GetCompression(compressionFormat, ImageType.ImageColor);

            // Save Native Image
            CITiffIO.AppendImageToTiff(imageColor, tiff, comprFormatNative, comprQuality);
        }
        /// <summary>
        /// Appends Image to Tiff
        /// </summary>
        /// <param name="imageGrey">Gray Image</param>
        /// <param name="tiff">Tiff-Handle</param>
        /// <param name="compressionFormat">Compression Format</param>
        /// <param name="comprQuality">Compression Quality(for images)</param>
        internal static unsafe void AppendImageToTiff(CIImageGrey* imageGrey, CITiffHandle* tiff, CompressionFormat compressionFormat, int comprQuality)
        {
            // Get native Compression Format
            CITiffIO.ETiffCompression comprFormatNative = NativeMethods.GetCompression(compressionFormat, ImageType.ImageGrey);

            // Save Native Image
            CITiffIO.AppendImageToTiff(imageGrey, tiff, comprFormatNative, comprQuality);
        }
        /// <summary>
        /// Appends Image to Tiff
        /// </summary>
        /// <param name="image">Binary Image</param>
        /// <param name="tiff">Tiff-Handle</param>
        /// <param name="compressionFormat">Compression Format</param>
        /// <param name="comprQuality">Compression Quality(for images)</param>
        internal static unsafe void AppendImageToTiff(CIImage* image, CITiffHandle* tiff, CompressionFormat compressionFormat, int comprQuality)
        {
            // Get native Compression Format
            CITiffIO.ETiffCompression comprFormatNative = NativeMethods.GetCompression(compressionFormat, ImageType.ImageBin);

            // Save Native Image
            CITiffIO.AppendImageToTiff(image, tiff, comprFormatNative, comprQuality);
        }
        #endregion

        #region Image to Tiff Buffer
        /// <summary>
        /// Converts a Color Image to Tiff buffer
        /// </summary>
        /// <param name="image">Color Image</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageToTiffBuffer(CIImageColour* image)
        {
            // Buffer output keeps the same defaults as file output: ZLIB with quality -1 for
            // colour.
            return TiffIO.ImageToTiffBuffer(image, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Converts a Gray Image to Tiff buffer
        /// </summary>
        /// <param name="imageGrey">Gray Image</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageToTiffBuffer(CIImageGrey* imageGrey)
        {
            // Grey buffers share the colour defaults so both paths produce the same encoding.
            return TiffIO.ImageToTiffBuffer(imageGrey, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Converts a Binary Image to Tiff buffer
        /// </summary>
        /// <param name="image">Binary Image</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageToTiffBuffer(CIImage* image)
        {
            // Bilevel buffers use CCITT Group 4, matching the file and list overloads.
            return TiffIO.ImageToTiffBuffer(image, CompressionFormat.BinCCITTFax4, -1);
        }
        #endregion

        #region List of Images to Tiff buffer
        /// <summary>
        /// Converts a vector(list) of color images to a tiff
        /// </summary>
        /// <param name="imageVec">list of images</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageColourVec* imageVec)
        {
            // Multi-page colour buffers use ZLIB with quality -1, the same as single-page output.
            return TiffIO.ImageVecToTiffBuffer(imageVec, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Converts a vector(list) of greyscale images to a tiff
        /// </summary>
        /// <param name="imageGreyVec">list of images</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageGreyVec* imageGreyVec)
        {
            // Multi-page grey buffers keep the ZLIB default.
            return TiffIO.ImageVecToTiffBuffer(imageGreyVec, CompressionFormat.ComprZLIB, -1);
        }
        /// <summary>
        /// Converts a vector(list) of binary images to a tiff
        /// </summary>
        /// <param name="imageVec">list of images</param>
        /// <returns>Tiff buffer</returns>
        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageVec* imageVec)
        {
            // Multi-page bilevel buffers keep CCITT Group 4, so every bilevel path writes the same
            // compression.
            return TiffIO.ImageVecToTiffBuffer(imageVec, CompressionFormat.BinCCITTFax4, -1);
        }
        #endregion
    }
}
