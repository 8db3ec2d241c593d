using System;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Image Rotation
    /// </summary>
    internal static class ImageRotation
    {
        /// <summary>
        /// Convert Radians to Angle degree
        /// </summary>
        /// <param name="radians">Angle in Radians</param>
        /// <returns>Angle in degree</returns>
        public static double RadiansToDegree(double radians)
        {
            // Multiplies by 180/π, so π radians gives 180.0 and 0.5 radians gives about 28.65
            // degrees.
            return 180.0 / Math.PI * radians;
        }
    }
}
