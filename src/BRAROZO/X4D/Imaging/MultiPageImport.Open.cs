namespace BRAROZO.X4D.Imaging
{
    public partial class MultiPageImport
    {
        /// <summary>
        /// Resets, then detects the file's format. A TIFF is opened into the handle block; a JPEG
        /// is one page, read from its path by LoadPage. Any other file is refused.
        /// </summary>
        public unsafe void Open(string filePath)
        {
            this.Reset();
            using (ImageFormatDetector detector = new ImageFormatDetector(filePath))
            {
                FileFormat fileFormat = detector.FileFormat;
                if (fileFormat == FileFormat.Any)
                {
                    NativeMethods.RaiseError("Unsupported file format", filePath);
                }
                this.m_FilePath = filePath;
                this.m_FileFormat = fileFormat;
                if (this.IsTiff)
                {
                    CITiffHandle* tiff = detector.DetachTiffHandle();
                    this.m_Tiff->Tiff = tiff->Tiff;
                    CITiffHandle.Delete(tiff);
                }
                else
                {
                    this.m_PageCount = 1;
                }
            }
        }
    }
}
