using System;
using System.Collections.Generic;
using System.IO;
using BRAROZO.X4D.Imaging;

/// <summary>
/// Calls from the managed wrapper into the native imaging core: memory, errors, TIFF pages and
/// the compression mapping.
/// </summary>
internal static unsafe class NativeMethods
{
    /// <summary>A zero-filled block; give it back with Delete.</summary>
    internal static void* New(ulong size)
    {
        return Core.Memory.Alloc((long)size);
    }

    internal static void Delete(void* block, ulong size)
    {
        Core.Memory.Free(block);
    }

    /// <summary>A null block is allowed.</summary>
    internal static void Free(void* block)
    {
        Core.Memory.Free(block);
    }

    internal static void RaiseError(string message)
    {
        throw new InvalidOperationException(message);
    }

    internal static void RaiseError(string message, string detail)
    {
        throw new InvalidOperationException(message + ": " + detail);
    }

    /// <summary>Disposes every image of the list and empties it.</summary>
    internal static void DeleteAll(List<ImageBase> images)
    {
        foreach (ImageBase image in images)
        {
            if (image != null)
                image.Dispose();
        }
        images.Clear();
    }

    /// <summary>
    /// Bytes to reserve for one TIFF page: the uncompressed pixels, which bound what the
    /// compressions give for scanned pages, and room for the tags.
    /// </summary>
    internal static ulong EstimateImageSize(int width, int height, CITiffIO.ETiffCompression compression, int bitsPerPixel)
    {
        return ((ulong)width * (ulong)bitsPerPixel + 7) / 8 * (ulong)height + 1024;
    }

    /// <summary>
    /// TIFF compression for an image type: ComprDefault, or a format the type can't take, gives
    /// the type's default (Group 4 for bilevel, ZLIB for grey and colour).
    /// </summary>
    internal static CITiffIO.ETiffCompression GetCompression(CompressionFormat comprFormat, ImageType imageType)
    {
        bool binary = imageType == ImageType.ImageBin;
        switch (comprFormat)
        {
            case CompressionFormat.ComprNONE:
                return CITiffIO.ETiffCompression.NONE;
            case CompressionFormat.ComprLZW:
                return CITiffIO.ETiffCompression.LZW;
            case CompressionFormat.ComprJPEG:
                return binary ? CITiffIO.ETiffCompression.CCITTFAX4 : CITiffIO.ETiffCompression.JPEG;
            case CompressionFormat.ComprZLIB:
                return CITiffIO.ETiffCompression.ADOBE_DEFLATE;
            case CompressionFormat.COMPRJP2KLOSSY:
            case CompressionFormat.COMPRJP2KLOSSLESS:
                RaiseError("JPEG 2000 compression is not supported", comprFormat.ToString());
                break;
            case CompressionFormat.BinRLE1D:
                return binary ? CITiffIO.ETiffCompression.CCITTRLE : CITiffIO.ETiffCompression.ADOBE_DEFLATE;
            case CompressionFormat.BinCCITTFax3:
                return binary ? CITiffIO.ETiffCompression.CCITTFAX3 : CITiffIO.ETiffCompression.ADOBE_DEFLATE;
        }
        return binary ? CITiffIO.ETiffCompression.CCITTFAX4 : CITiffIO.ETiffCompression.ADOBE_DEFLATE;
    }

    /// <summary>Closes the TIFF that the handle holds; the handle block itself stays.</summary>
    internal static void CloseTiff(CITiffHandle* handle)
    {
        CITiffIO.Destroy(handle);
    }

    /// <summary>Reads a page in its own type into the image; the image is left empty for no such page.</summary>
    internal static void ImportTiffPage(CITiffHandle* handle, int pageIndex, Image targetImage, FileFormat fileFormat)
    {
        targetImage.AssignNative(CITiffIO.ReadPage(handle, pageIndex));
    }

    internal static int GetTiffPageCount(tiff* handle)
    {
        return CITiffIO.PageCount(handle);
    }

    /// <summary>
    /// Reads the first page of a TIFF file or a JPEG file into a new native image of the file's
    /// type; Any detects the format.
    /// </summary>
    internal static CIImageData* ReadImage(string filePath, FileFormat fileFormat)
    {
        using (ImageFormatDetector detector = new ImageFormatDetector(filePath))
        {
            if (fileFormat == FileFormat.Any)
                fileFormat = detector.FileFormat;
            if (fileFormat == FileFormat.TiffBinary || fileFormat == FileFormat.TiffGrey || fileFormat == FileFormat.TiffAny)
                return CheckRead(CITiffIO.ReadPage(detector.ObtainTiff(), 0), filePath);
        }
        if (fileFormat == FileFormat.JpegGrey || fileFormat == FileFormat.JpegAny)
        {
            using (CharBuffer buffer = new CharBuffer(File.ReadAllBytes(filePath)))
                return CheckRead(ReadImage(buffer), filePath);
        }
        RaiseError("Unsupported file format", filePath);
        return null;
    }

    /// <summary>Reads a TIFF (first page) or a JPEG from a buffer into a new native image.</summary>
    internal static CIImageData* ReadImage(CharBuffer buffer)
    {
        CECCharBuffer* native = CharBuffer.GetNative(buffer);
        if (TiffIO.IsTiff(buffer))
        {
            CITiffHandle* handle = CITiffIO.Open(native);
            try { return CheckRead(CITiffIO.ReadPage(handle, 0), "buffer"); }
            finally { CloseTiff(handle); CITiffHandle.Delete(handle); }
        }
        if (JpegIO.JpegType(buffer) == ImageType.ImageNone)
            RaiseError("Unsupported buffer format");
        return CIJPegIO.Read(native);
    }

    private static CIImageData* CheckRead(CIImageData* image, string source)
    {
        if (image == null)
            RaiseError("Cannot read image", source);
        return image;
    }

    /// <summary>The type that a native image's bits a pixel give.</summary>
    internal static ImageType TypeOf(CIImageData* image)
    {
        return image == null ? ImageType.ImageNone
             : image->BitsPerPixel == 1 ? ImageType.ImageBin
             : image->BitsPerPixel == 8 ? ImageType.ImageGrey : ImageType.ImageColor;
    }

    /// <summary>Passes an image of the expected type on; frees one of another type and raises an error.</summary>
    internal static CIImageData* CheckType(CIImageData* image, ImageType imageType)
    {
        ImageType actual = TypeOf(image);
        if (actual != imageType)
        {
            CIImageData.Release(image);
            RaiseError("Invalid image type, expected " + imageType, actual.ToString());
        }
        return image;
    }

    /// <summary>The native image that an image object holds, or null.</summary>
    internal static CIImageData* Native(ImageBase image)
    {
        return (CIImageData*)image.HImage;
    }

    internal static void Fill(ImageBase image, System.Windows.Int32Rect rect, bool white)
    {
        CIImageData.FillRect(Native(image), rect.X, rect.Y, rect.Width, rect.Height, white);
    }

    internal static CIImageData* CopyRect(ImageBase image, System.Windows.Int32Rect rect)
    {
        return CIImageData.CopyRect(Native(image), rect.X, rect.Y, rect.Width, rect.Height);
    }

    /// <summary>Scales to the size rounded to the nearest pixel.</summary>
    internal static CIImageData* Scale(ImageBase image, double scaleX, double scaleY, InterpolationMode quality)
    {
        return CIImageData.Scale(Native(image), (int)(image.Width * scaleX + 0.5), (int)(image.Height * scaleY + 0.5), quality == InterpolationMode.NearestNeighbor);
    }

    /// <summary>Null parameters mean the defaults. CropToInk applies to bilevel images only.</summary>
    internal static CIImageData* Rotate(ImageBase image, double degreesCCW, ImageRotationParams rotationParams)
    {
        ImageRotationParams p = rotationParams ?? new ImageRotationParams();
        CIImageData* source = Native(image);
        if (source == null)
            return null;
        if (!(p.CropToInk && image.IsBinary))
            return CIImageData.Rotate(source, degreesCCW, p.InterpolationQuality == InterpolationMode.NearestNeighbor, p.SigmaAngleDegree);
        CIImageData* cropped = CIImageData.CropToInk(source);
        try { return CIImageData.Rotate(cropped, degreesCCW, true, p.SigmaAngleDegree); }
        finally { CIImageData.Release(cropped); }
    }

    internal static void ReleaseHandle(NativeHandle* handle) => Clear(handle);

    internal static void FinishRecord(NativeRecord* record) => Clear(record);

    internal static void CloseToken(NativeToken* token) => Clear(token);

    internal static void PreparePoint(CECPointBase* point) => Clear(point);

    internal static void FlushCell(NativeCell* cell) => Clear(cell);

    /// <summary>Clears the 16 bytes of a root struct.</summary>
    private static void Clear(void* block)
    {
        for (int i = 0; i < 16; i++)
            ((byte*)block)[i] = 0;
    }
}
