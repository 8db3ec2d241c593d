namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Image Types
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// ImageNone is zero, the default of an unset field, and is what the type checks return for
        /// data they do not recognise.
        /// </summary>
        ImageNone,
        ImageBin,
        ImageGrey,
        ImageColor
    }
}
