using System;

namespace BRAROZO.X4D.Imaging
{
    public partial class CharBuffer
    {
        /// <summary>
        /// An empty buffer.
        /// </summary>
        public CharBuffer()
        {
            m_CharBuffer = new NativeCharBuffer();
        }

        /// <summary>
        /// A native buffer holding a copy of the array.
        /// </summary>
        public CharBuffer(byte[] array) : this()
        {
            unsafe { m_CharBuffer.Reset(CECCharBuffer.FromArray(array)); }
        }

        /// <summary>
        /// Takes over a native buffer.
        /// </summary>
        internal unsafe CharBuffer(CECCharBuffer* native) : this()
        {
            m_CharBuffer.Reset(native);
        }

        ~CharBuffer()
        {
            Dispose(false);
        }

        bool HasNative { get { unsafe { return m_CharBuffer.GetNative() != null; } } }

        /// <summary>
        /// The native buffer of a CharBuffer, null for a null CharBuffer.
        /// </summary>
        internal static unsafe CECCharBuffer* GetNative(CharBuffer buffer)
        {
            return buffer == null ? null : buffer.GetNative();
        }
    }

    public partial class NativeCharBuffer
    {
        /// <summary>
        /// Deletes the held buffer and keeps the new one.
        /// </summary>
        public unsafe void Reset(CECCharBuffer* buffer)
        {
            CECCharBuffer* old = this.m_Native;
            this.m_Native = buffer;
            if (old != buffer)
                CECCharBuffer.Delete(old);
        }

        /// <summary>
        /// Makes an empty native buffer when none is held, so this never returns null.
        /// </summary>
        public unsafe CECCharBuffer* ObtainNative()
        {
            if (this.m_Native == null)
                this.m_Native = CECCharBuffer.Create();
            return this.m_Native;
        }
    }
}
