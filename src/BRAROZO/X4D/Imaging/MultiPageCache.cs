/*
 * Loads the pages of a multi-page file on demand and keeps them in an Images list with one slot
 * per page. Open resets both members, opens the file through the importer and adds one empty Image
 * per page. ObtainPage fills a slot through the importer the first time the page is asked for, or
 * again after the slot was emptied. FlushAllExcept empties slots to free memory. PageCount is the
 * list's count, not the importer's.
 */
namespace BRAROZO.X4D.Imaging
{

    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    public class MultiPageCache : IDisposable
    {
        private MultiPageImport m_Importer = new MultiPageImport();
        private Images m_Images = new Images();

        ~MultiPageCache()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Resets, disposes and nulls both members; the final Reset finds both fields null and does
        /// nothing.
        /// </summary>
        private void ReleaseManaged()
        {
            this.Reset();
            if (this.m_Images != null)
            {
                this.m_Images.Dispose();
            }
            this.m_Images = null;
            if (this.m_Importer != null)
            {
                this.m_Importer.Dispose();
            }
            this.m_Importer = null;
            this.Reset();
        }

        /// <summary>
        /// Closes the file through the importer but keeps the pages already loaded in the list.
        /// </summary>
        public void CloseFile()
        {
            if (this.m_Importer != null)
            {
                this.m_Importer.Reset();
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
                this.Reset();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Reset()
        {
            if (this.m_Importer != null)
            {
                this.m_Importer.Reset();
            }
            if (this.m_Images != null)
            {
                this.m_Images.Reset();
            }
        }

        /// <summary>
        /// An index outside 0..PageCount-1 empties every page; emptied pages reload on their next
        /// ObtainPage.
        /// </summary>
        public void FlushAllExcept(int pageIndex)
        {
            int pageCount = this.PageCount;
            for (int i = 0; i < pageCount; i++)
            {
                if (i != pageIndex)
                {
                    this.m_Images[i].Reset();
                }
            }
        }

        /// <summary>
        /// Returns null for an out-of-range index. A null slot is replaced with a new Image, and
        /// the cast requires every stored item to be an Image.
        /// </summary>
        public Image ObtainPage(int pageIndex)
        {
            if ((pageIndex < 0) || (pageIndex >= this.PageCount))
            {
                return null;
            }
            Image image = (Image) this.m_Images[pageIndex];
            if (image == null)
            {
                image = new Image();
                this.m_Images[pageIndex] = image;
            }
            if (ImageBase.IsNullOrEmpty(image))
            {
                this.m_Importer.LoadPage(pageIndex, image);
            }
            return image;
        }

        public void Open(string filePath)
        {
            this.Reset();
            this.m_Importer.Open(filePath);
            // Adds one empty placeholder for each page the importer reports.
            for (int i = this.m_Importer.PageCount; i > 0; i--)
            {
                this.m_Images.Add(new Image());
            }
        }

        public MultiPageImport Importer =>
            this.m_Importer;

        public Images ImageList =>
            this.m_Images;

        public int PageCount
        {
            get
            {
                int count;
                Images images = this.m_Images;
                if (images == null)
                {
                    count = 0;
                }
                else
                {
                    count = images.Count;
                }
                return count;
            }
        }
    }
}
