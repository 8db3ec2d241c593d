/*
 * Opaque 16-byte native point; Prepare passes its pointer on to NativeMethods.PreparePoint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

// CECPointBase
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal unsafe struct CECPointBase
{
    /// <summary>
    /// StructLayout Size pads this 8-byte field out to 16 bytes.
    /// </summary>
    private long m_Data;

    public static void Prepare(CECPointBase* point)
    {
        NativeMethods.PreparePoint(point);
    }
}
