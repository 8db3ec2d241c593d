using System;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Helper Class for Jpegs
    /// </summary>
    internal static partial class JpegIO
    {
        #region Type Identification
        /// <summary>
        /// Get Type
        /// </summary>
        /// <param name="buffer">Image Buffer</param>
        /// <returns>Image Type</returns>
        internal static unsafe ImageType JpegType(CharBuffer buffer)
        {
            // Native Function eJpegType
            CIJPegIO.EJPegType typeNative = CIJPegIO.JpegType(CharBuffer.GetNative(buffer));
            // Only grey and RGB JPEGs are mapped; any other native result, including one for
            // unreadable data, becomes ImageNone rather than an exception.
            switch (typeNative)
            {
                case CIJPegIO.EJPegType.JPEG_GREY:
                    return ImageType.ImageGrey;
                case CIJPegIO.EJPegType.JPEG_RGB:
                    return ImageType.ImageColor;
                default:
                    return ImageType.ImageNone;
            }
        }
        #endregion
    }
}
