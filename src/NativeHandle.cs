/*
 * Opaque 16-byte native handle; Release passes its pointer on to NativeMethods.ReleaseHandle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

// NativeHandle
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal unsafe struct NativeHandle
{
    /// <summary>
    /// StructLayout Size pads this 8-byte field out to 16 bytes.
    /// </summary>
    private long m_Data;

    public static void Release(NativeHandle* handle)
    {
        NativeMethods.ReleaseHandle(handle);
    }
}
