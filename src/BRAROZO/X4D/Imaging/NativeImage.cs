/*
 * Reads and writes the fields of native images by casting them to CIImageData, so the same generic
 * methods serve bilevel, grey and colour images. The resolution methods take a NativeHolder and
 * look at its current image without making one.
 */
namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Accessors of the native images: size, stride, pixels, references and resolution.
    /// </summary>
    internal static unsafe class NativeImage
    {
        /// <summary>
        /// Width and height read through the pointer, so the image must not be null; stride and
        /// pixels below give 0 and null for a null image instead.
        /// </summary>
        internal static int GetWidth<T>(T* image) where T : unmanaged => ((CIImageData*)image)->Width;

        internal static int GetHeight<T>(T* image) where T : unmanaged => ((CIImageData*)image)->Height;

        internal static int GetStride<T>(T* image) where T : unmanaged => image == null ? 0 : ((CIImageData*)image)->Stride;

        internal static byte* GetPixels<T>(T* image) where T : unmanaged => image == null ? null : ((CIImageData*)image)->Pixels;

        /// <summary>Takes one reference to the image.</summary>
        internal static void AddRef<T>(T* image) where T : unmanaged => CIImageData.AddRef((CIImageData*)image);

        /// <summary>
        /// Takes the image itself rather than a holder, so the pointer must not be null; both
        /// resolutions are written together.
        /// </summary>
        internal static void OverwriteResolution<T>(T* image, float xResolution, float yResolution) where T : unmanaged
        {
            ((CIImageData*)image)->XResolution = xResolution;
            ((CIImageData*)image)->YResolution = yResolution;
        }

        /// <summary>
        /// GetNative is used, not ObtainNative, so an empty holder reads as 0 and no empty native
        /// image gets created just to be read.
        /// </summary>
        internal static double GetXResolution<T>(NativeHolder<T> holder) where T : unmanaged
        {
            CIImageData* image = (CIImageData*)holder.GetNative();
            return image == null ? 0 : image->XResolution;
        }

        internal static double GetYResolution<T>(NativeHolder<T> holder) where T : unmanaged
        {
            CIImageData* image = (CIImageData*)holder.GetNative();
            return image == null ? 0 : image->YResolution;
        }

        /// <summary>An image with no native object has no resolution to set.</summary>
        internal static void SetXResolution<T>(NativeHolder<T> holder, double value) where T : unmanaged
        {
            // The double is narrowed to the float field, so a value such as 300.0 is kept exactly
            // while precision beyond a float is lost.
            CIImageData* image = (CIImageData*)holder.GetNative();
            if (image != null)
                image->XResolution = (float)value;
        }

        internal static void SetYResolution<T>(NativeHolder<T> holder, double value) where T : unmanaged
        {
            CIImageData* image = (CIImageData*)holder.GetNative();
            if (image != null)
                image->YResolution = (float)value;
        }
    }
}
