/*
 * Reads pages of an image file through a native TIFF handle kept in an 8-byte block that this
 * object allocates and zeroes. PageCount asks the native handle for the count on first use and
 * caches it. LoadPage uses the native TIFF page import for the three TIFF formats and otherwise
 * reads the whole file from the stored path. Reset closes the TIFF and clears the cached count,
 * format and path. ReleaseHandle also frees the block, after which the handle is null.
 */
namespace BRAROZO.X4D.Imaging
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class MultiPageImport : IDisposable
    {
        private string m_FilePath;
        private unsafe CITiffHandle* m_Tiff;
        private int m_PageCount;
        private FileFormat m_FileFormat;

        /// <summary>
        /// Allocates the 8-byte block and zeroes it, so the native pointer inside starts empty. If
        /// anything throws before constructed is set, the finally deletes the block. A null
        /// allocation leaves m_Tiff null.
        /// </summary>
        public unsafe MultiPageImport()
        {
            CITiffHandle* handle;
            this.m_FilePath = null;
            this.m_Tiff = null;
            this.m_PageCount = 0;
            this.m_FileFormat = FileFormat.Any;
            CITiffHandle* block = (CITiffHandle*) NativeMethods.New(8UL);
            bool constructed = false;
            try
            {
                if (block != null)
                {
                    *((long*) block) = 0L;
                    handle = block;
                    constructed = true;
                }
                else
                {
                    handle = null;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    NativeMethods.Delete(block, 8UL);
                }
            }
            this.m_Tiff = handle;
        }

        ~MultiPageImport()
        {
            this.Dispose(false);
        }

        public unsafe void Reset()
        {
            if (this.m_Tiff != null)
            {
                NativeMethods.CloseTiff(this.m_Tiff);
            }
            // Clearing the count makes the next PageCount read query the handle again.
            this.m_PageCount = 0;
            this.m_FileFormat = FileFormat.Any;
            this.m_FilePath = "";
        }

        /// <summary>
        /// Frees the block after closing it and nulls the field, so the handle cannot be used for
        /// loading afterwards.
        /// </summary>
        private unsafe void ReleaseHandle()
        {
            this.Reset();
            if (this.m_Tiff != null)
            {
                NativeMethods.CloseTiff(this.m_Tiff);
                NativeMethods.Delete(this.m_Tiff, 8UL);
            }
            this.m_Tiff = null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both paths free the native handle; Reset also runs again inside ReleaseHandle.
            if (disposing)
            {
                this.Reset();
                this.ReleaseHandle();
            }
            else
            {
                this.ReleaseHandle();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe FileFormat FileFormat =>
            this.m_FileFormat;

        public bool IsEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.PageCount == 0);
            }
        }

        public bool IsTiff
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                switch (this.m_FileFormat)
                {
                    case FileFormat.TiffBinary:
                    case FileFormat.TiffGrey:
                    case FileFormat.TiffAny:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The target is reset first, so an out-of-range index leaves it empty, and a null target
        /// does nothing at all. For non-TIFF formats, pageIndex is only range-checked and the whole
        /// file is read as one image.
        /// </summary>
        public unsafe void LoadPage(int pageIndex, Image targetImage)
        {
            if (targetImage != null)
            {
                targetImage.Reset();
                if ((pageIndex >= 0) && (pageIndex < this.PageCount))
                {
                    bool isTiff;
                    FileFormat fileFormat = this.m_FileFormat;
                    switch (fileFormat)
                    {
                        case FileFormat.TiffBinary:
                        case FileFormat.TiffGrey:
                        case FileFormat.TiffAny:
                            isTiff = true;
                            break;

                        default:
                            isTiff = false;
                            break;
                    }
                    if (isTiff)
                    {
                        NativeMethods.ImportTiffPage(this.m_Tiff, pageIndex, targetImage, fileFormat);
                    }
                    else
                    {
                        targetImage.ReadFromFile(this.m_FilePath, fileFormat);
                    }
                }
            }
        }

        /// <summary>
        /// A cached value of 0 means the count is not yet known, so a file with no pages is queried
        /// again on each access. The block holds a pointer to the native tiff object, which is read
        /// here and passed to the count query.
        /// </summary>
        public unsafe int PageCount
        {
            get
            {
                if (this.m_PageCount == 0)
                {
                    tiff* handle = *((tiff**) this.m_Tiff);
                    this.m_PageCount = NativeMethods.GetTiffPageCount(handle);
                }
                return this.m_PageCount;
            }
        }
    }
}
