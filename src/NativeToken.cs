/*
 * Opaque 16-byte native token; Close passes its pointer on to NativeMethods.CloseToken.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

// NativeToken
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal unsafe struct NativeToken
{
    /// <summary>
    /// StructLayout Size pads this 8-byte field out to 16 bytes.
    /// </summary>
    private long m_Data;

    public static void Close(NativeToken* token)
    {
        NativeMethods.CloseToken(token);
    }
}
