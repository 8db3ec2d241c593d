namespace BRAROZO.X4D.Imaging
{
    using System;

    public partial class Images
    {
        /// <summary>
        /// The page at the index; a page may be null.
        /// </summary>
        public ImageBase this[int index]
        {
            get
            {
                return this.m_Images[index];
            }
            set
            {
                this.m_Images[index] = value;
            }
        }

        /// <summary>
        /// Replaces the content with one image per page of the file, in order, each of the page's
        /// own type; a JPEG gives one page. The report, when given, gets the number of pages read.
        /// </summary>
        public void Read(string filePath, MultipageReadWriteReport stats)
        {
            this.Reset();
            using (MultiPageImport importer = new MultiPageImport())
            {
                importer.Open(filePath);
                for (int i = 0; i < importer.PageCount; i++)
                {
                    Image image = new Image();
                    importer.LoadPage(i, image);
                    this.Add(image);
                }
            }
            if (stats != null)
            {
                stats.PageCount = this.Count;
            }
        }

        /// <summary>
        /// As Read(filePath, stats), from a TIFF or JPEG buffer.
        /// </summary>
        public unsafe void Read(CharBuffer tiffBuffer, MultipageReadWriteReport stats)
        {
            this.Reset();
            if (TiffIO.IsTiff(tiffBuffer))
            {
                CITiffHandle* tiff = CITiffIO.Open(CharBuffer.GetNative(tiffBuffer));
                try
                {
                    for (int i = NativeMethods.GetTiffPageCount(tiff->Tiff), page = 0; page < i; page++)
                    {
                        Image image = new Image();
                        NativeMethods.ImportTiffPage(tiff, page, image, FileFormat.TiffAny);
                        this.Add(image);
                    }
                }
                finally
                {
                    NativeMethods.CloseTiff(tiff);
                    CITiffHandle.Delete(tiff);
                }
            }
            else
            {
                Image image = new Image();
                this.Add(image);
                image.ReadFromBuffer(tiffBuffer);
            }
            if (stats != null)
            {
                stats.PageCount = this.Count;
            }
        }

        public void WriteToTiffFile(string filePath, TiffParams tiffPar)
        {
            this.WriteToTiff(filePath, tiffPar);
        }

        /// <summary>
        /// The buffer starts with room for the estimated size of all pages.
        /// </summary>
        public CharBuffer WriteToTiffBuffer(TiffParams tiffPar)
        {
            return this.WriteToTiff(null, tiffPar);
        }

        /// <summary>
        /// Writes every page that is not null, in order, each with the compression for its type;
        /// null parameters mean the defaults. An empty collection is refused.
        /// </summary>
        private unsafe CharBuffer WriteToTiff(string filePath, TiffParams tiffPar)
        {
            this.CheckEmptyImageCollection();
            TiffParams p = tiffPar ?? new TiffParams();
            CIImageData*[] pages = new CIImageData*[this.Count];
            int count = 0;
            foreach (ImageBase image in this.m_Images)
            {
                if (image != null)
                {
                    pages[count++] = NativeMethods.Native(image);
                }
            }
            fixed (CIImageData** first = pages)
            {
                return TiffIO.ToTiff(first, count, filePath, p.Compression, p.GetQualityForCurrentFormat(), this.EstimateCompressedSize(p.Compression));
            }
        }
    }
}
