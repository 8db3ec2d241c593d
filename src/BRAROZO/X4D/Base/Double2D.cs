namespace BRAROZO.X4D.Base
{
    /// <summary>
    /// A pair of doubles, such as a resolution or a pair of scale factors (X, then Y).
    /// </summary>
    public struct Double2D
    {
        public Double2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
