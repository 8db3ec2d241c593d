namespace BRAROZO.X4D.Imaging
{
    using System;

    /// <summary>
    /// Copies pixels between native images and buffers in a PixelArrayFormat.
    /// </summary>
    internal static unsafe class PixelBufferIO
    {
        internal static CharBuffer ImageToBuffer(CIImage* image, PixelArrayFormat format)
        {
            return ImageToBuffer((CIImageData*)image, ImageType.ImageBin, format);
        }

        internal static CharBuffer ImageToBuffer(CIImageGrey* image, PixelArrayFormat format)
        {
            return ImageToBuffer((CIImageData*)image, ImageType.ImageGrey, format);
        }

        internal static CharBuffer ImageToBuffer(CIImageColour* image, PixelArrayFormat format)
        {
            return ImageToBuffer((CIImageData*)image, ImageType.ImageColor, format);
        }

        /// <summary>The image type that a format holds.</summary>
        internal static ImageType TypeOf(PixelArrayFormat format)
        {
            return format == PixelArrayFormat.Color_RGB ? ImageType.ImageColor
                 : format == PixelArrayFormat.G_ALIGN_4_LE_L2R ? ImageType.ImageGrey : ImageType.ImageBin;
        }

        /// <summary>Bytes of one row of the format, padding included.</summary>
        internal static int RowBytes(PixelArrayFormat format, int width)
        {
            int bits = TypeOf(format) == ImageType.ImageBin ? 1 : TypeOf(format) == ImageType.ImageGrey ? 8 : 24;
            int align = format == PixelArrayFormat.B_ALIGN_2_LE_L2R ? 2 : format == PixelArrayFormat.Color_RGB ? 1 : 4;
            return (width * bits + align * 8 - 1) / (align * 8) * align;
        }

        /// <summary>
        /// A buffer of the image's pixels in the format, empty for no image. A format of another
        /// image type is refused.
        /// </summary>
        private static CharBuffer ImageToBuffer(CIImageData* image, ImageType imageType, PixelArrayFormat format)
        {
            if (TypeOf(format) != imageType)
                NativeMethods.RaiseError("Invalid PixelArrayFormat, expected " + imageType, format.ToString());
            CharBuffer buffer = new CharBuffer();
            if (image == null)
                return buffer;
            int rowBytes = RowBytes(format, image->Width);
            buffer.Alloc(rowBytes * image->Height);
            byte* target = (byte*)buffer.Buffer.ToPointer();
            for (int y = 0; y < image->Height; y++)
                Buffer.MemoryCopy(image->Pixels + (long)y * image->Stride, target + (long)y * rowBytes, rowBytes, Math.Min(rowBytes, image->Stride));
            return buffer;
        }

        /// <summary>
        /// A new native image of the format's type holding the buffer's pixels and the resolution.
        /// A buffer smaller than the format needs for that size is refused.
        /// </summary>
        internal static CIImageData* BufferToImage(PixelArrayFormat format, CharBuffer pixelArray, int width, int height, double resolutionX, double resolutionY)
        {
            int rowBytes = RowBytes(format, width);
            if (pixelArray.Size < (long)rowBytes * height)
                NativeMethods.RaiseError("Pixel buffer too small for " + width + " x " + height, format.ToString());
            ImageType imageType = TypeOf(format);
            CIImageData* image = CIImageData.New(width, height, imageType == ImageType.ImageBin ? 1 : imageType == ImageType.ImageGrey ? 8 : 24);
            byte* source = (byte*)pixelArray.Buffer.ToPointer();
            for (int y = 0; y < image->Height; y++)
                Buffer.MemoryCopy(source + (long)y * rowBytes, image->Pixels + (long)y * image->Stride, image->Stride, Math.Min(rowBytes, image->Stride));
            image->XResolution = (float)resolutionX;
            image->YResolution = (float)resolutionY;
            return image;
        }
    }
}
