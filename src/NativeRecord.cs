/*
 * Opaque 16-byte native record; Finish passes its pointer on to NativeMethods.FinishRecord.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

// NativeRecord
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal unsafe struct NativeRecord
{
    /// <summary>
    /// StructLayout Size pads this 8-byte field out to 16 bytes.
    /// </summary>
    private long m_Data;

    public static void Finish(NativeRecord* record)
    {
        NativeMethods.FinishRecord(record);
    }
}
