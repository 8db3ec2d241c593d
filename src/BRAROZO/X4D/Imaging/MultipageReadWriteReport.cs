namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// What a multi-page read did: the number of pages read.
    /// </summary>
    public class MultipageReadWriteReport
    {
        public int PageCount { get; set; }
    }
}
