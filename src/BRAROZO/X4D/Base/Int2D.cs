namespace BRAROZO.X4D.Base
{
    /// <summary>
    /// A pair of integers: a size (X the width, Y the height) or a point.
    /// </summary>
    public struct Int2D
    {
        public Int2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
