// Stands in for the native imaging core, which is not part of this repository: the native image
// types (bilevel, grey, colour), their vectors and the unmanaged memory they live in, with the
// pixel work that the managed wrapper calls.
using System;
using System.Threading;

namespace Core
{
    internal static unsafe class Memory
    {
        /// <summary>Zero-filled unmanaged block.</summary>
        public static void* Alloc(long size)
        {
            byte* block = (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal(new IntPtr(Math.Max(size, 1)));
            for (long i = 0; i < size; i++)
                block[i] = 0;
            return block;
        }

        public static void Free(void* block)
        {
            if (block != null)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(new IntPtr(block));
        }
    }
}

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Layout shared by the three native image types: top-down rows padded to 4 bytes; bilevel has
    /// the leftmost pixel in the high bit and a set bit black, grey has 0 black and 255 white, colour
    /// holds R, G, B. Resolution is in dots per inch, 0 when unset. A new image holds no reference
    /// and is white.
    /// </summary>
    internal unsafe struct CIImageData
    {
        public int Width;
        public int Height;
        public int Stride;
        public int BitsPerPixel;
        public int RefCount;
        public float XResolution;
        public float YResolution;
        public byte* Pixels;

        public static CIImageData* New(int width, int height, int bitsPerPixel)
        {
            CIImageData* image = (CIImageData*)Core.Memory.Alloc(sizeof(CIImageData));
            image->Width = Math.Max(width, 0);
            image->Height = Math.Max(height, 0);
            image->BitsPerPixel = bitsPerPixel;
            image->Stride = (image->Width * bitsPerPixel + 31) / 32 * 4;
            image->Pixels = (byte*)Core.Memory.Alloc((long)image->Stride * image->Height);
            FillRect(image, 0, 0, image->Width, image->Height, true);
            return image;
        }

        public static void AddRef(CIImageData* image)
        {
            Interlocked.Increment(ref image->RefCount);
        }

        /// <summary>Gives back one reference; the image is freed when none is left.</summary>
        public static void Release(CIImageData* image)
        {
            if (image != null && Interlocked.Decrement(ref image->RefCount) <= 0)
            {
                Core.Memory.Free(image->Pixels);
                Core.Memory.Free(image);
            }
        }

        public int Channels { get { return BitsPerPixel == 24 ? 3 : 1; } }

        /// <summary>Channel c of a pixel, 0 black to 255 white.</summary>
        public byte Get(int x, int y, int c)
        {
            byte* row = Pixels + (long)y * Stride;
            if (BitsPerPixel == 1)
                return (row[x >> 3] & (0x80 >> (x & 7))) != 0 ? (byte)0 : (byte)255;
            return row[x * Channels + c];
        }

        /// <summary>Sets channel c of a pixel; bilevel turns black at 127.5 or less.</summary>
        public void Set(int x, int y, int c, double value)
        {
            byte* row = Pixels + (long)y * Stride;
            if (BitsPerPixel == 1)
            {
                if (value <= 127.5)
                    row[x >> 3] |= (byte)(0x80 >> (x & 7));
                else
                    row[x >> 3] &= (byte)~(0x80 >> (x & 7));
            }
            else
                row[x * Channels + c] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        /// <summary>Fills the part of the rectangle that lies inside the image.</summary>
        public static void FillRect(CIImageData* image, int x, int y, int width, int height, bool white)
        {
            if (image == null)
                return;
            int x1 = (int)Math.Min((long)x + width, image->Width), y1 = (int)Math.Min((long)y + height, image->Height);
            for (int j = Math.Max(y, 0); j < y1; j++)
                for (int i = Math.Max(x, 0); i < x1; i++)
                    for (int c = 0; c < image->Channels; c++)
                        image->Set(i, j, c, white ? 255 : 0);
        }

        /// <summary>A new image of the part of the rectangle inside the source; null for no source.</summary>
        public static CIImageData* CopyRect(CIImageData* source, int x, int y, int width, int height)
        {
            if (source == null)
                return null;
            int x0 = Math.Max(x, 0), y0 = Math.Max(y, 0);
            int x1 = (int)Math.Min((long)x + width, source->Width), y1 = (int)Math.Min((long)y + height, source->Height);
            CIImageData* copy = New(x1 - x0, y1 - y0, source->BitsPerPixel);
            copy->XResolution = source->XResolution;
            copy->YResolution = source->YResolution;
            for (int j = 0; j < copy->Height; j++)
                for (int i = 0; i < copy->Width; i++)
                    for (int c = 0; c < source->Channels; c++)
                        copy->Set(i, j, c, source->Get(x0 + i, y0 + j, c));
            return copy;
        }

        public static CIImageData* Copy(CIImageData* source)
        {
            return source == null ? null : CopyRect(source, 0, 0, source->Width, source->Height);
        }

        /// <summary>
        /// Nearest takes the nearest source pixel; otherwise each new pixel is the average of the
        /// source area it covers. The resolution follows the scale.
        /// </summary>
        public static CIImageData* Scale(CIImageData* source, int width, int height, bool nearest)
        {
            if (source == null)
                return null;
            CIImageData* scaled = New(width, height, source->BitsPerPixel);
            if (scaled->Width == 0 || scaled->Height == 0 || source->Width == 0 || source->Height == 0)
                return scaled;
            double fx = (double)source->Width / scaled->Width, fy = (double)source->Height / scaled->Height;
            scaled->XResolution = (float)(source->XResolution / fx);
            scaled->YResolution = (float)(source->YResolution / fy);
            for (int y = 0; y < scaled->Height; y++)
                for (int x = 0; x < scaled->Width; x++)
                    for (int c = 0; c < source->Channels; c++)
                    {
                        if (nearest)
                        {
                            scaled->Set(x, y, c, source->Get(Math.Min((int)((x + 0.5) * fx), source->Width - 1), Math.Min((int)((y + 0.5) * fy), source->Height - 1), c));
                            continue;
                        }
                        double x0 = x * fx, x1 = (x + 1) * fx, y0 = y * fy, y1 = (y + 1) * fy, sum = 0, area = 0;
                        for (int j = (int)y0; j < y1 && j < source->Height; j++)
                            for (int i = (int)x0; i < x1 && i < source->Width; i++)
                            {
                                double weight = (Math.Min(y1, j + 1) - Math.Max(y0, j)) * (Math.Min(x1, i + 1) - Math.Max(x0, i));
                                sum += weight * source->Get(i, j, c);
                                area += weight;
                            }
                        scaled->Set(x, y, c, sum / area);
                    }
            return scaled;
        }

        /// <summary>
        /// Turns the source counter-clockwise about its centre into the bounding box of the turned
        /// image, the uncovered area white. An angle within sigma of a multiple of 90 degrees turns
        /// exactly by that multiple. Bilevel and nearest take the nearest pixel, else bilinear.
        /// </summary>
        public static CIImageData* Rotate(CIImageData* source, double degreesCCW, bool nearest, double sigmaDegree)
        {
            if (source == null)
                return null;
            double angle = degreesCCW % 360 + (degreesCCW % 360 < 0 ? 360 : 0);
            int quarter = (int)Math.Round(angle / 90);
            bool exact = Math.Abs(angle - quarter * 90) <= sigmaDegree;
            double cos = exact ? new[] { 1, 0, -1, 0 }[quarter % 4] : Math.Cos(angle * Math.PI / 180);
            double sin = exact ? new[] { 0, 1, 0, -1 }[quarter % 4] : Math.Sin(angle * Math.PI / 180);
            int w = source->Width, h = source->Height;
            CIImageData* rotated = New((int)Math.Round(w * Math.Abs(cos) + h * Math.Abs(sin)), (int)Math.Round(w * Math.Abs(sin) + h * Math.Abs(cos)), source->BitsPerPixel);
            bool swap = Math.Abs(sin) > Math.Abs(cos);
            rotated->XResolution = swap ? source->YResolution : source->XResolution;
            rotated->YResolution = swap ? source->XResolution : source->YResolution;
            nearest = nearest || exact || source->BitsPerPixel == 1;
            for (int y = 0; y < rotated->Height; y++)
                for (int x = 0; x < rotated->Width; x++)
                {
                    double dx = x + 0.5 - rotated->Width / 2.0, dy = y + 0.5 - rotated->Height / 2.0;
                    double sx = dx * cos - dy * sin + w / 2.0, sy = dx * sin + dy * cos + h / 2.0;
                    for (int c = 0; c < source->Channels; c++)
                    {
                        if (nearest)
                        {
                            rotated->Set(x, y, c, source->Sample((int)Math.Floor(sx), (int)Math.Floor(sy), c));
                            continue;
                        }
                        double px = sx - 0.5, py = sy - 0.5;
                        int ix = (int)Math.Floor(px), iy = (int)Math.Floor(py);
                        double fx = px - ix, fy = py - iy;
                        double top = source->Sample(ix, iy, c) * (1 - fx) + source->Sample(ix + 1, iy, c) * fx;
                        double bottom = source->Sample(ix, iy + 1, c) * (1 - fx) + source->Sample(ix + 1, iy + 1, c) * fx;
                        rotated->Set(x, y, c, top * (1 - fy) + bottom * fy);
                    }
                }
            return rotated;
        }

        /// <summary>White outside the image.</summary>
        byte Sample(int x, int y, int c)
        {
            return x >= 0 && y >= 0 && x < Width && y < Height ? Get(x, y, c) : (byte)255;
        }

        /// <summary>A copy cropped to the bounding box of the black pixels; a copy as it is when none is black.</summary>
        public static CIImageData* CropToInk(CIImageData* source)
        {
            int x0 = source->Width, y0 = source->Height, x1 = -1, y1 = -1;
            for (int y = 0; y < source->Height; y++)
                for (int x = 0; x < source->Width; x++)
                    if (source->Get(x, y, 0) == 0)
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y);
                        x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
            return x1 < 0 ? Copy(source) : CopyRect(source, x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }
    }

    /// <summary>Native bilevel image.</summary>
    internal struct CIImage { internal CIImageData Data; }

    /// <summary>Native greyscale image.</summary>
    internal struct CIImageGrey { internal CIImageData Data; }

    /// <summary>Native colour image.</summary>
    internal struct CIImageColour { internal CIImageData Data; }

    /// <summary>Native vectors of images, as the native core hands them to TIFF writing.</summary>
    internal unsafe struct CIImageVec { public int Count; public CIImage** Items; }

    internal unsafe struct CIImageGreyVec { public int Count; public CIImageGrey** Items; }

    internal unsafe struct CIImageColourVec { public int Count; public CIImageColour** Items; }
}
