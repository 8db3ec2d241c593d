namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Kind of scaling: ScaleDilate takes the nearest pixel, ScaleAverage averages the covered area.
    /// </summary>
    public enum ScaleType
    {
        ScaleDilate,
        ScaleAverage
    }
}
