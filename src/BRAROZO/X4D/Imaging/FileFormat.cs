namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Image file formats. TiffAny and JpegAny hold colour (24 bits a pixel); Any stands for a file
    /// of no known format, and as a request it means the format is detected.
    /// </summary>
    public enum FileFormat
    {
        Any,
        TiffBinary,
        TiffGrey,
        TiffAny,
        JpegGrey,
        JpegAny
    }
}
