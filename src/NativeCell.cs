/*
 * Opaque 16-byte native cell; Flush passes its pointer on to NativeMethods.FlushCell.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

// NativeCell
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal unsafe struct NativeCell
{
    /// <summary>
    /// StructLayout Size pads this 8-byte field out to 16 bytes.
    /// </summary>
    private long m_Data;

    public static void Flush(NativeCell* cell)
    {
        NativeMethods.FlushCell(cell);
    }
}
