// Stands in for the native imaging core, which is not part of this repository: its byte buffer
// in unmanaged memory.
using System;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>Native byte buffer: a size and an unmanaged block of that many bytes.</summary>
    public unsafe struct CECCharBuffer
    {
        public int Size;
        public byte* Buffer;

        /// <summary>An empty buffer object.</summary>
        public static CECCharBuffer* Create()
        {
            return (CECCharBuffer*)Core.Memory.Alloc(sizeof(CECCharBuffer));
        }

        /// <summary>Gives the buffer size zeroed bytes and returns this object.</summary>
        public CECCharBuffer* Init(int size)
        {
            Core.Memory.Free(Buffer);
            Size = Math.Max(size, 0);
            Buffer = (byte*)Core.Memory.Alloc(Size);
            fixed (CECCharBuffer* self = &this)
                return self;
        }

        /// <summary>A new buffer holding a copy of the bytes.</summary>
        internal static CECCharBuffer* FromArray(byte[] bytes)
        {
            CECCharBuffer* buffer = Create()->Init(bytes.Length);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, new IntPtr(buffer->Buffer), bytes.Length);
            return buffer;
        }

        internal byte[] ToArray()
        {
            byte[] bytes = new byte[Size];
            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(Buffer), bytes, 0, Size);
            return bytes;
        }

        public static void Delete(CECCharBuffer* buffer)
        {
            if (buffer != null)
                Core.Memory.Free(buffer->Buffer);
            Core.Memory.Free(buffer);
        }
    }
}
