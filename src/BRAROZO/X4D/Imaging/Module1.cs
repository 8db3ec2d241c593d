namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Accessors of the native images, under the names the wrapper calls them by.
    /// </summary>
    internal static unsafe class Module1
    {
        internal static int tv(CIImage* image) => image->Data.Width;
        internal static int sh(CIImageGrey* image) => image->Data.Width;
        internal static int tu(CIImageColour* image) => image->Data.Width;

        internal static int tt(CIImage* image) => image->Data.Height;
        internal static int si(CIImageGrey* image) => image->Data.Height;
        internal static int ts(CIImageColour* image) => image->Data.Height;

        internal static int ur(CIImage* image) => image == null ? 0 : image->Data.Stride;
        internal static int uq(CIImageGrey* image) => image == null ? 0 : image->Data.Stride;
        internal static int up(CIImageColour* image) => image == null ? 0 : image->Data.Stride;

        internal static byte* uo(CIImage* image) => image == null ? null : image->Data.Pixels;
        internal static byte* un(CIImageGrey* image) => image == null ? null : image->Data.Pixels;
        internal static byte* um(CIImageColour* image) => image == null ? null : image->Data.Pixels;

        /// <summary>Takes one reference to the image.</summary>
        internal static void uy(CIImage* image, int reserved) => CIImageData.AddRef((CIImageData*)image);
        internal static void ux(CIImageGrey* image, int reserved) => CIImageData.AddRef((CIImageData*)image);
        internal static void uw(CIImageColour* image, int reserved) => CIImageData.AddRef((CIImageData*)image);

        internal static void tq(CIImage* image, float xResolution, float yResolution) => Overwrite((CIImageData*)image, xResolution, yResolution);
        internal static void to(CIImageGrey* image, float xResolution, float yResolution) => Overwrite((CIImageData*)image, xResolution, yResolution);
        internal static void tn(CIImageColour* image, float xResolution, float yResolution) => Overwrite((CIImageData*)image, xResolution, yResolution);

        internal static double lv(BinNativeHolder holder) => XResolution((CIImageData*)holder.GetNative());
        internal static double lw(BinNativeHolder holder) => YResolution((CIImageData*)holder.GetNative());
        internal static double mk(GreyNativeHolder holder) => XResolution((CIImageData*)holder.GetNative());
        internal static double ml(GreyNativeHolder holder) => YResolution((CIImageData*)holder.GetNative());
        internal static double mb(ColorNativeHolder holder) => XResolution((CIImageData*)holder.GetNative());
        internal static double mc(ColorNativeHolder holder) => YResolution((CIImageData*)holder.GetNative());

        internal static void kv(BinNativeHolder holder, double value) => SetXResolution((CIImageData*)holder.GetNative(), value);
        internal static void ky(BinNativeHolder holder, double value) => SetYResolution((CIImageData*)holder.GetNative(), value);
        internal static void kw(GreyNativeHolder holder, double value) => SetXResolution((CIImageData*)holder.GetNative(), value);
        internal static void kz(GreyNativeHolder holder, double value) => SetYResolution((CIImageData*)holder.GetNative(), value);
        internal static void kx(ColorNativeHolder holder, double value) => SetXResolution((CIImageData*)holder.GetNative(), value);
        internal static void la(ColorNativeHolder holder, double value) => SetYResolution((CIImageData*)holder.GetNative(), value);

        private static void Overwrite(CIImageData* image, float xResolution, float yResolution)
        {
            image->XResolution = xResolution;
            image->YResolution = yResolution;
        }

        private static double XResolution(CIImageData* image) => image == null ? 0 : image->XResolution;

        private static double YResolution(CIImageData* image) => image == null ? 0 : image->YResolution;

        /// <summary>An image with no native object has no resolution to set.</summary>
        private static void SetXResolution(CIImageData* image, double value)
        {
            if (image != null)
                image->XResolution = (float)value;
        }

        private static void SetYResolution(CIImageData* image, double value)
        {
            if (image != null)
                image->YResolution = (float)value;
        }
    }
}
