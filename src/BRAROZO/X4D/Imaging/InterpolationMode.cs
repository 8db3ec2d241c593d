namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Interpolation used when scaling or rotating. NearestNeighbor takes the nearest source pixel;
    /// the others average or interpolate.
    /// </summary>
    public enum InterpolationMode
    {
        NearestNeighbor,
        Fant,
        HighQuality,
        HighQualitySharp
    }
}
