/*
 * Compression choices for image output; TiffIO pairs each with an ImageType in
 * NativeMethods.GetCompression, defaulting colour and grey to ComprZLIB and binary to
 * BinCCITTFax4.
 */
namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Image compression formats
    /// </summary>
    public enum CompressionFormat
    {
        ComprNONE,
        ComprLZW,
        ComprJPEG,        
        ComprZLIB,
        COMPRJP2KLOSSY,
        COMPRJP2KLOSSLESS,
        BinRLE1D,
        BinCCITTFax3,
        BinCCITTFax4,
        ComprDefault
    }
}
