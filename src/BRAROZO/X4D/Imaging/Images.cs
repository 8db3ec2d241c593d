/*
 * Holds an ordered list of ImageBase pages and offers many entry points that funnel into a few
 * read and write operations. Reads from a path or buffer go through Read with a null stats object.
 * Byte arrays are first wrapped in a temporary CharBuffer, which a finally block disposes even if
 * reading throws. Reset and Dispose(true) hand the list to NativeMethods.DeleteAll, while
 * Dispose(false) does nothing.
 */
namespace BRAROZO.X4D.Imaging
{

    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public partial class Images : IDisposable
    {
        /// <summary>
        /// Entries may be null, because Add accepts any value; EstimateCompressedSize skips null
        /// entries.
        /// </summary>
        private List<ImageBase> m_Images;

        public Images()
        {
            this.m_Images = new List<ImageBase>();
        }

        public void Reset()
        {
            NativeMethods.DeleteAll(this.m_Images);
        }

        public void Add(ImageBase image)
        {
            this.m_Images.Add(image);
        }

        /// <summary>
        /// A null sequence is ignored rather than passed to List.AddRange, which would throw.
        /// </summary>
        public void AddRange(IEnumerable<ImageBase> images)
        {
            if (images != null)
            {
                this.m_Images.AddRange(images);
            }
        }

        /// <summary>
        /// Raises an error through NativeMethods.RaiseError when no page is held.
        /// </summary>
        private void CheckEmptyImageCollection()
        {
            if (this.IsEmpty)
            {
                NativeMethods.RaiseError("Empty image collection.");
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                NativeMethods.DeleteAll(this.m_Images);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds up a size estimate for each page. Each page's compression is chosen from the
        /// requested format and that page's image type. Null entries are skipped, and an empty list
        /// gives 0.
        /// </summary>
        private ulong EstimateCompressedSize(CompressionFormat comprFormat)
        {
            ImageBase item;
            ulong size = 0L;
            List<ImageBase>.Enumerator enumerator = this.m_Images.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    item = enumerator.Current;
                    if (item != null)
                    {
                        size += NativeMethods.EstimateImageSize(item.Width, item.Height, NativeMethods.GetCompression(comprFormat, item.ImageType), item.BitsPerPixel);
                    }
                }
                while (enumerator.MoveNext());
            }
            return size;
        }

        /// <summary>
        /// The detector is disposed in finally, so it is released whether reading the format
        /// succeeds or throws.
        /// </summary>
        public static unsafe FileFormat DetectFileFormat(string filePath)
        {
            ImageFormatDetector detector = null;
            try
            {
                detector = new ImageFormatDetector(filePath);
                return detector.FileFormat;
            }
            finally
            {
                if (detector != null)
                {
                    detector.Dispose();
                }
            }
        }

        public bool IsEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_Images.Count == 0);
            }
        }

        /// <summary>
        /// Exposes the live list, so changes made through it change this collection.
        /// </summary>
        public List<ImageBase> Items =>
            this.m_Images;

        public int Count =>
            this.m_Images.Count;

        /// <summary>
        /// Copies the buffer contents into a managed array before the buffer is disposed, so the
        /// returned array does not depend on the native buffer.
        /// </summary>
        public unsafe byte[] WriteToTiffArray(TiffParams tiffPar)
        {
            byte[] array;
            CharBuffer buffer = null;
            try
            {
                buffer = this.WriteToTiffBuffer(tiffPar);
                array = buffer.CopyArray();
            }
            finally
            {
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
            return array;
        }

        /// <summary>
        /// Same as WriteToTiffFile(filePath): the output is TIFF with null parameters.
        /// </summary>
        public void WriteToFile(string filePath)
        {
            this.WriteToTiffFile(filePath, null);
        }

        public void WriteToTiffFile(string filePath)
        {
            this.WriteToTiffFile(filePath, null);
        }

        public void Read(string filePath)
        {
            this.Read(filePath, null);
        }

        /// <summary>
        /// ReadFromFile, ReadFromBuffer and the single-argument Read overloads all pass a null
        /// stats object.
        /// </summary>
        public void ReadFromFile(string filePath)
        {
            this.Read(filePath, null);
        }

        public void ReadFromBuffer(CharBuffer buffer)
        {
            this.Read(buffer, null);
        }

        public void Read(CharBuffer tiffBuffer)
        {
            this.Read(tiffBuffer, null);
        }

        /// <summary>
        /// The wrapping buffer lives only for this call and is disposed whether Read succeeds or
        /// throws.
        /// </summary>
        public void Read(byte[] tiffBuffer)
        {
            CharBuffer buffer = null;
            try
            {
                buffer = new CharBuffer(tiffBuffer);
                this.Read(buffer, null);
            }
            finally
            {
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
        }

        public void Read(byte[] tiffBuffer, MultipageReadWriteReport stats)
        {
            CharBuffer buffer = null;
            try
            {
                buffer = new CharBuffer(tiffBuffer);
                this.Read(buffer, stats);
            }
            finally
            {
                if (buffer != null)
                {
                    buffer.Dispose();
                }
            }
        }
    }
}
