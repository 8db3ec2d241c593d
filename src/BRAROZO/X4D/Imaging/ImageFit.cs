namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// How ImageDisplay fits an image into the display.
    /// </summary>
    public enum ImageFit
    {
        FitNone,
        FitWidth,
        FitHeight,
        FitMaxDimension,
        FitMinDimension,
        FitFill
    }
}
