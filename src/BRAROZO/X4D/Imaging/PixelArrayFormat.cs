namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Layouts of pixel arrays: rows top-down, little-endian, left to right.
    /// </summary>
    public enum PixelArrayFormat
    {
        /// <summary>
        /// Bilevel, 1 bit a pixel, leftmost pixel in the high bit, set bit black, rows padded to 2
        /// bytes.
        /// </summary>
        B_ALIGN_2_LE_L2R,
        /// <summary>
        /// Bilevel as B_ALIGN_2_LE_L2R, rows padded to 4 bytes.
        /// </summary>
        B_ALIGN_4_LE_L2R,
        /// <summary>
        /// Greyscale, 1 byte a pixel, 0 black and 255 white, rows padded to 4 bytes.
        /// </summary>
        G_ALIGN_4_LE_L2R,
        /// <summary>
        /// Colour, 3 bytes a pixel in the order R, G, B, rows not padded.
        /// </summary>
        Color_RGB
    }
}
