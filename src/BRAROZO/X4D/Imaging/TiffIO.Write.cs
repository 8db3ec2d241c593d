/*
 * Writes native images as TIFF pages, to a file or to a new buffer, all through the ToTiff that
 * takes an array of image pointers and a count. The single-image overloads cast their typed
 * pointer to CIImageData and pass the local's address as a one-element array. The vector overloads
 * pass the vector's items and count. The overloads here give 0 as the buffer's starting capacity.
 */
using System;

namespace BRAROZO.X4D.Imaging
{
    internal static partial class TiffIO
    {
        #region Image to Tiff File
        internal static unsafe void ImageToTiffFile(CIImageColour* imageColor, String filePath, CompressionFormat compressionFormat, int comprQuality)
        {
            // The address of this local serves as a one-element CIImageData** array; it lives on
            // the stack, which is enough because ToTiff uses it only during the call.
            CIImageData* image = (CIImageData*)imageColor;
            TiffIO.ToTiff(&image, 1, filePath, compressionFormat, comprQuality, 0);
        }

        internal static unsafe void ImageToTiffFile(CIImageGrey* imageGrey, String filePath, CompressionFormat compressionFormat, int comprQuality)
        {
            CIImageData* image = (CIImageData*)imageGrey;
            TiffIO.ToTiff(&image, 1, filePath, compressionFormat, comprQuality, 0);
        }

        internal static unsafe void ImageToTiffFile(CIImage* imageBin, String filePath, CompressionFormat compressionFormat, int comprQuality)
        {
            CIImageData* image = (CIImageData*)imageBin;
            TiffIO.ToTiff(&image, 1, filePath, compressionFormat, comprQuality, 0);
        }
        #endregion

        #region Image to Tiff Buffer
        /// <summary>
        /// A null path makes ToTiff build the TIFF in memory and return it; with a path, ToTiff
        /// returns null, which the file overloads drop.
        /// </summary>
        internal static unsafe CharBuffer ImageToTiffBuffer(CIImageColour* imageColor, CompressionFormat compressionFormat, int comprQuality)
        {
            CIImageData* image = (CIImageData*)imageColor;
            return TiffIO.ToTiff(&image, 1, null, compressionFormat, comprQuality, 0);
        }

        internal static unsafe CharBuffer ImageToTiffBuffer(CIImageGrey* imageGrey, CompressionFormat compressionFormat, int comprQuality)
        {
            CIImageData* image = (CIImageData*)imageGrey;
            return TiffIO.ToTiff(&image, 1, null, compressionFormat, comprQuality, 0);
        }

        internal static unsafe CharBuffer ImageToTiffBuffer(CIImage* imageBin, CompressionFormat compressionFormat, int comprQuality)
        {
            CIImageData* image = (CIImageData*)imageBin;
            return TiffIO.ToTiff(&image, 1, null, compressionFormat, comprQuality, 0);
        }
        #endregion

        #region List of Images to Tiff buffer
        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageColourVec* imageVec, CompressionFormat compressionFormat, int comprQuality)
        {
            // The items are cast as a whole, treating each one as a CIImageData pointer, just as
            // the single-image overloads cast their one pointer.
            return TiffIO.ToTiff((CIImageData**)imageVec->Items, imageVec->Count, null, compressionFormat, comprQuality, 0);
        }

        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageGreyVec* imageGreyVec, CompressionFormat compressionFormat, int comprQuality)
        {
            return TiffIO.ToTiff((CIImageData**)imageGreyVec->Items, imageGreyVec->Count, null, compressionFormat, comprQuality, 0);
        }

        internal static unsafe CharBuffer ImageVecToTiffBuffer(CIImageVec* imageVec, CompressionFormat compressionFormat, int comprQuality)
        {
            return TiffIO.ToTiff((CIImageData**)imageVec->Items, imageVec->Count, null, compressionFormat, comprQuality, 0);
        }
        #endregion

        /// <summary>
        /// Writes one image with the parameters; null parameters mean the defaults.
        /// </summary>
        internal static unsafe CharBuffer ToTiff(CIImageData* image, String filePath, TiffParams tiffPar)
        {
            TiffParams p = tiffPar ?? new TiffParams();
            // The quality comes from GetQualityForCurrentFormat, so it follows the chosen
            // compression.
            return TiffIO.ToTiff(&image, 1, filePath, p.Compression, p.GetQualityForCurrentFormat(), 0);
        }

        /// <summary>
        /// Writes the images as pages, in order, each with the compression for its own type, to the
        /// file, or to a new buffer (of capacity bytes to start with) when the path is null.
        /// </summary>
        internal static unsafe CharBuffer ToTiff(CIImageData** images, int count, String filePath, CompressionFormat compressionFormat, int comprQuality, ulong capacity)
        {
            // A null path chooses an in-memory TIFF starting at capacity bytes; otherwise the file
            // at the path is created.
            CITiffHandle* tiff = filePath == null ? CITiffIO.Create(capacity) : CITiffIO.Create(filePath);
            try
            {
                // Compression is resolved per page from its bits per pixel, so with ComprJPEG a
                // bilevel page gets Group 4 while a grey page in the same call gets JPEG; the
                // quality goes unchanged to every page.
                for (int i = 0; i < count; i++)
                    CITiffIO.AppendImageToTiff(images[i], tiff, NativeMethods.GetCompression(compressionFormat, NativeMethods.TypeOf(images[i])), comprQuality);
                // CloseToBuffer runs before the finally block, so the data is taken out while the
                // handle still holds it.
                return filePath == null ? new CharBuffer(CITiffIO.CloseToBuffer(tiff)) : null;
            }
            finally
            {
                // Runs on success and when any page fails; both steps are needed because CloseTiff
                // closes the TIFF but leaves the handle block, which Delete then frees.
                NativeMethods.CloseTiff(tiff);
                CITiffHandle.Delete(tiff);
            }
        }
    }
}
