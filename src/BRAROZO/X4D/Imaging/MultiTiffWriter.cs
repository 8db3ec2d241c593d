/*
 * Holds the output path and a native TIFF handle pointer that starts null. Close closes and frees
 * the handle block and then sets the field to null. Explicit Dispose, the finalizer and repeated
 * Close calls therefore all end in the same state, and later calls do nothing.
 */
namespace BRAROZO.X4D.Imaging
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class MultiTiffWriter : IDisposable
    {
        private string m_FilePath;
        private unsafe CITiffHandle* m_Tiff;


        public unsafe MultiTiffWriter(string filePath)
        {
            this.m_FilePath = filePath;
            this.m_Tiff = null;
        }

        ~MultiTiffWriter()
        {
            this.Dispose(false);
        }

        private void ReleaseManaged()
        {
            this.Close();
        }

        /// <summary>
        /// Does the same cleanup as ReleaseManaged: both dispose paths only call Close.
        /// </summary>
        private void ReleaseUnmanaged()
        {
            this.Close();
        }

        public unsafe void Close()
        {
            if (this.m_Tiff != null)
            {
                NativeMethods.CloseTiff(this.m_Tiff);
                if (this.m_Tiff != null)
                {
                    NativeMethods.CloseTiff(this.m_Tiff);
                    NativeMethods.Delete(this.m_Tiff, 8UL);
                }
                this.m_Tiff = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public string FilePath =>
            this.m_FilePath;
    }
}
