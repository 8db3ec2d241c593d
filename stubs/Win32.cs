// Stands in for the native imaging core, which is not part of this repository: the Win32
// declarations it shares with the wrapper (a device-independent bitmap header and GDI handles).
using System.Runtime.InteropServices;

/// <summary>BITMAPV4HEADER of the Win32 API, 108 bytes; a palette may follow it.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BITMAPV4HEADER
{
    public uint bV4Size;
    public int bV4Width;
    public int bV4Height;
    public ushort bV4Planes;
    public ushort bV4BitCount;
    public uint bV4V4Compression;
    public uint bV4SizeImage;
    public int bV4XPelsPerMeter;
    public int bV4YPelsPerMeter;
    public uint bV4ClrUsed;
    public uint bV4ClrImportant;
    public uint bV4RedMask;
    public uint bV4GreenMask;
    public uint bV4BlueMask;
    public uint bV4AlphaMask;
    public uint bV4CSType;
    public unsafe fixed int bV4Endpoints[9];
    public uint bV4GammaRed;
    public uint bV4GammaGreen;
    public uint bV4GammaBlue;
}

/// <summary>Opaque Win32 types, only handled through pointers.</summary>
internal struct tagBITMAPINFO { }

internal struct HDC__ { }

internal struct HBITMAP__ { }

internal struct HBRUSH__ { }
