namespace BRAROZO.X4D.Imaging
{
    using System;

    /// <summary>
    /// Holds one reference to a native image. Reset gives back the reference to the old image,
    /// which is freed when no other holder has it, and keeps the new one, whose reference the
    /// caller has already taken.
    /// </summary>
    internal abstract unsafe class NativeHolder<T> : IDisposable where T : unmanaged
    {
        private T* m_Native;

        protected abstract int BitsPerPixel { get; }

        public T* GetNative()
        {
            return this.m_Native;
        }

        /// <summary>
        /// Makes an empty native image when none is held, so this never returns null.
        /// </summary>
        public T* ObtainNative()
        {
            if (this.m_Native == null)
            {
                CIImageData* image = CIImageData.New(0, 0, this.BitsPerPixel);
                CIImageData.AddRef(image);
                this.m_Native = (T*)image;
            }
            return this.m_Native;
        }

        public void Reset(T* image)
        {
            CIImageData* old = (CIImageData*)this.m_Native;
            this.m_Native = image;
            CIImageData.Release(old);
        }

        public void Dispose()
        {
            this.Reset(null);
        }
    }

    internal sealed class BinNativeHolder : NativeHolder<CIImage>
    {
        protected override int BitsPerPixel => 1;
    }

    internal sealed class GreyNativeHolder : NativeHolder<CIImageGrey>
    {
        protected override int BitsPerPixel => 8;
    }

    internal sealed class ColorNativeHolder : NativeHolder<CIImageColour>
    {
        protected override int BitsPerPixel => 24;
    }
}
