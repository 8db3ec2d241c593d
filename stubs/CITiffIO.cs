// Stands in for the native imaging core, which is not part of this repository: its TIFF handles
// and TIFF input and output, done here through BitMiracle.LibTiff.NET.
using System;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

/// <summary>An open TIFF: a handle to the LibTiff object, kept in unmanaged memory.</summary>
internal struct tiff
{
    public IntPtr Handle;

    internal static unsafe Tiff Get(tiff* native)
    {
        return native == null ? null : (Tiff)GCHandle.FromIntPtr(native->Handle).Target;
    }
}

namespace BRAROZO.X4D.Imaging
{
    /// <summary>8 bytes holding a tiff pointer, null when no file is open.</summary>
    public unsafe struct CITiffHandle
    {
        internal tiff* Tiff;

        internal static CITiffHandle* Create(Tiff opened)
        {
            CITiffHandle* handle = (CITiffHandle*)NativeMethods.New(8UL);
            if (opened != null)
            {
                handle->Tiff = (tiff*)NativeMethods.New((ulong)sizeof(tiff));
                handle->Tiff->Handle = GCHandle.ToIntPtr(GCHandle.Alloc(opened));
            }
            return handle;
        }

        public static void Delete(CITiffHandle* handle)
        {
            NativeMethods.Free(handle);
        }
    }

    internal static unsafe class CITiffIO
    {
        public enum ETiffType { TIFF_NONE, TIFF_BINARY, TIFF_GREY, TIFF_COLOR }

        /// <summary>Values are libtiff's own compression numbers.</summary>
        public enum ETiffCompression
        {
            NONE = 1, CCITTRLE = 2, CCITTFAX3 = 3, CCITTFAX4 = 4, LZW = 5, JPEG = 7, ADOBE_DEFLATE = 8
        }

        sealed class SilentErrorHandler : TiffErrorHandler
        {
            public override void WarningHandler(Tiff tif, string method, string format, params object[] args) { }

            public override void WarningHandlerExt(Tiff tif, object clientData, string method, string format, params object[] args) { }
        }

        static CITiffIO()
        {
            Tiff.SetErrorHandler(new SilentErrorHandler());
        }

        static bool HasTiffHeader(byte[] head, int length)
        {
            return length >= 4 && ((head[0] == 'I' && head[1] == 'I' && head[2] == 42 && head[3] == 0)
                                || (head[0] == 'M' && head[1] == 'M' && head[2] == 0 && head[3] == 42));
        }

        public static bool IsTiff(CECCharBuffer* buffer)
        {
            byte[] head = new byte[4];
            if (buffer != null)
                Marshal.Copy(new IntPtr(buffer->Buffer), head, 0, Math.Min(buffer->Size, 4));
            return buffer != null && HasTiffHeader(head, buffer->Size);
        }

        public static ETiffType TiffType(CECCharBuffer* buffer)
        {
            CITiffHandle* handle = Open(buffer);
            try { return GetTiffType(handle); }
            finally { Destroy(handle); CITiffHandle.Delete(handle); }
        }

        /// <summary>Opens a TIFF file for reading; the handle holds no file when it is not a TIFF.</summary>
        public static CITiffHandle* Open(string filePath)
        {
            byte[] head = new byte[4];
            int length;
            using (FileStream file = File.OpenRead(filePath))
                length = file.Read(head, 0, 4);
            return CITiffHandle.Create(HasTiffHeader(head, length) ? Tiff.Open(filePath, "r") : null);
        }

        public static CITiffHandle* Open(CECCharBuffer* buffer)
        {
            return CITiffHandle.Create(IsTiff(buffer) ? Tiff.ClientOpen("buffer", "r", new MemoryStream(buffer->ToArray()), new TiffStream()) : null);
        }

        /// <summary>Opens a new TIFF file for writing.</summary>
        public static CITiffHandle* Create(string filePath)
        {
            Tiff opened = Tiff.Open(filePath, "w");
            if (opened == null)
                NativeMethods.RaiseError("Cannot write TIFF file", filePath);
            return CITiffHandle.Create(opened);
        }

        /// <summary>Opens a new TIFF in memory for writing, with room for capacity bytes.</summary>
        public static CITiffHandle* Create(ulong capacity)
        {
            return CITiffHandle.Create(Tiff.ClientOpen("buffer", "w", new MemoryStream((int)Math.Min(capacity, int.MaxValue)), new TiffStream()));
        }

        /// <summary>Closes an in-memory TIFF and returns its bytes.</summary>
        public static CECCharBuffer* CloseToBuffer(CITiffHandle* handle)
        {
            MemoryStream stream = (MemoryStream)tiff.Get(handle->Tiff).Clientdata();
            Destroy(handle);
            return CECCharBuffer.FromArray(stream.ToArray());
        }

        /// <summary>Closes the file; a handle with no file is left as it is.</summary>
        public static void Destroy(CITiffHandle* handle)
        {
            if (handle == null || handle->Tiff == null)
                return;
            GCHandle held = GCHandle.FromIntPtr(handle->Tiff->Handle);
            ((Tiff)held.Target).Dispose();
            held.Free();
            NativeMethods.Free(handle->Tiff);
            handle->Tiff = null;
        }

        public static int PageCount(tiff* native)
        {
            return native == null ? 0 : tiff.Get(native).NumberOfDirectories();
        }

        /// <summary>Type of the current page: bilevel, grey 8-bit, RGB 8-bit, else none.</summary>
        public static ETiffType GetTiffType(CITiffHandle* handle)
        {
            Tiff tif = tiff.Get(handle->Tiff);
            if (tif == null)
                return ETiffType.TIFF_NONE;
            int bits = tif.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
            int samples = tif.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
            Photometric photometric = (Photometric)tif.GetFieldDefaulted(TiffTag.PHOTOMETRIC)[0].ToInt();
            bool mono = photometric == Photometric.MINISWHITE || photometric == Photometric.MINISBLACK;
            return bits == 1 && samples == 1 && mono ? ETiffType.TIFF_BINARY
                 : bits == 8 && samples == 1 && mono ? ETiffType.TIFF_GREY
                 : bits == 8 && samples == 3 ? ETiffType.TIFF_COLOR
                 : ETiffType.TIFF_NONE;
        }

        /// <summary>
        /// Reads a page into a new image of the page's type (any other TIFF becomes colour), with its
        /// resolution in dots per inch; null when there is no such page.
        /// </summary>
        public static CIImageData* ReadPage(CITiffHandle* handle, int page)
        {
            Tiff tif = tiff.Get(handle->Tiff);
            if (tif == null || page < 0 || page >= tif.NumberOfDirectories() || !tif.SetDirectory((short)page))
                return null;
            ETiffType type = GetTiffType(handle);
            int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int[] raster = new int[width * height];
            if (!tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
                NativeMethods.RaiseError("Cannot read TIFF page", page.ToString());
            CIImageData* image = CIImageData.New(width, height, type == ETiffType.TIFF_BINARY ? 1 : type == ETiffType.TIFF_GREY ? 8 : 24);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int pixel = raster[y * width + x];
                    image->Set(x, y, 0, Tiff.GetR(pixel));
                    if (image->Channels == 3)
                    {
                        image->Set(x, y, 1, Tiff.GetG(pixel));
                        image->Set(x, y, 2, Tiff.GetB(pixel));
                    }
                }
            double toInch = (ResUnit)tif.GetFieldDefaulted(TiffTag.RESOLUTIONUNIT)[0].ToInt() == ResUnit.CENTIMETER ? 2.54 : 1;
            FieldValue[] xres = tif.GetField(TiffTag.XRESOLUTION), yres = tif.GetField(TiffTag.YRESOLUTION);
            image->XResolution = xres == null ? 0 : (float)(xres[0].ToDouble() * toInch);
            image->YResolution = yres == null ? 0 : (float)(yres[0].ToDouble() * toInch);
            return image;
        }

        public static void AppendImageToTiff(CIImage* image, CITiffHandle* handle, ETiffCompression compression, int quality)
        {
            AppendImageToTiff((CIImageData*)image, handle, compression, quality);
        }

        public static void AppendImageToTiff(CIImageGrey* image, CITiffHandle* handle, ETiffCompression compression, int quality)
        {
            AppendImageToTiff((CIImageData*)image, handle, compression, quality);
        }

        public static void AppendImageToTiff(CIImageColour* image, CITiffHandle* handle, ETiffCompression compression, int quality)
        {
            AppendImageToTiff((CIImageData*)image, handle, compression, quality);
        }

        /// <summary>
        /// Writes the image as the next page: size, bits, photometric (bilevel MinIsWhite, grey
        /// MinIsBlack, colour RGB), compression, and the resolution when set. A quality of -1 keeps
        /// the library's default; otherwise it is the JPEG quality or the deflate level.
        /// </summary>
        public static void AppendImageToTiff(CIImageData* image, CITiffHandle* handle, ETiffCompression compression, int quality)
        {
            if (image == null || image->Width == 0 || image->Height == 0)
                NativeMethods.RaiseError("Cannot write an empty image");
            Tiff tif = tiff.Get(handle->Tiff);
            tif.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            tif.SetField(TiffTag.IMAGEWIDTH, image->Width);
            tif.SetField(TiffTag.IMAGELENGTH, image->Height);
            tif.SetField(TiffTag.BITSPERSAMPLE, image->BitsPerPixel == 1 ? 1 : 8);
            tif.SetField(TiffTag.SAMPLESPERPIXEL, image->Channels);
            tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tif.SetField(TiffTag.PHOTOMETRIC, image->BitsPerPixel == 1 ? Photometric.MINISWHITE
                                            : image->BitsPerPixel == 8 ? Photometric.MINISBLACK : Photometric.RGB);
            tif.SetField(TiffTag.COMPRESSION, (Compression)compression);
            if (quality >= 0 && compression == ETiffCompression.JPEG)
                tif.SetField(TiffTag.JPEGQUALITY, quality);
            if (quality >= 0 && compression == ETiffCompression.ADOBE_DEFLATE)
                tif.SetField(TiffTag.ZIPQUALITY, quality);
            tif.SetField(TiffTag.ROWSPERSTRIP, compression == ETiffCompression.JPEG ? (image->Height + 15) / 16 * 16 : image->Height);
            if (image->XResolution > 0 || image->YResolution > 0)
            {
                tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                tif.SetField(TiffTag.XRESOLUTION, image->XResolution);
                tif.SetField(TiffTag.YRESOLUTION, image->YResolution);
            }
            byte[] row = new byte[image->Stride];
            for (int y = 0; y < image->Height; y++)
            {
                Marshal.Copy(new IntPtr(image->Pixels + (long)y * image->Stride), row, 0, row.Length);
                if (!tif.WriteScanline(row, y))
                    NativeMethods.RaiseError("Cannot write TIFF", compression.ToString());
            }
            if (!tif.WriteDirectory())
                NativeMethods.RaiseError("Cannot write TIFF", compression.ToString());
        }
    }
}
