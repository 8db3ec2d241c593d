/*
 * Checks the managed image and buffer wrappers: bitmap export must give a 108-byte BITMAPV4HEADER
 * whose size, bit depth, resolution and palette agree with the exported pixel array of each image
 * type, and CharBuffer must allocate, copy out and reset unmanaged bytes.
 */
using System;
using System.Runtime.InteropServices;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Windows bitmap export and native buffers.</summary>
public class BufferAndBitmapTests
{
    [Fact]
    public void BitmapHeaderDescribesTheBitmapBufferOfEachType()
    {
        using (var bin = new ImageBin())
        using (var grey = new ImageGrey())
        using (var image = new Image())
        {
            bin.Create(20, 3);
            bin.OverwriteImageResolution(300, 600);
            grey.Create(5, 2);
            image.Create(5, 2, ImageType.ImageColor);

            byte[] bits = bin.GetMSBitmapArray();
            // Each 20-pixel bilevel row needs 20 bits, and the expected 12 bytes for 3 rows means
            // 4 bytes per row.
            Assert.Equal(4 * 3, bits.Length);
            IntPtr header = bin.MSBitmapV4Info;
            Assert.Equal(108, Marshal.ReadInt32(header, 0));
            Assert.Equal(20, Marshal.ReadInt32(header, 4));
            // A negative height marks the rows as top-down.
            Assert.Equal(-3, Marshal.ReadInt32(header, 8));
            Assert.Equal(1, Marshal.ReadInt16(header, 14));
            Assert.Equal(bits.Length, Marshal.ReadInt32(header, 20));
            // 300 dpi is 300 / 0.0254 = 11811.02 pixels per metre and 600 dpi is 23622.04, so the
            // header must hold 11811 and 23622.
            Assert.Equal(11811, Marshal.ReadInt32(header, 24));
            Assert.Equal(23622, Marshal.ReadInt32(header, 28));
            // The palette starts right after the 108-byte header: entry 0 is white and entry 1 is
            // black, so a set bit shows black.
            Assert.Equal(new[] { 0xFFFFFF, 0 }, new[] { Marshal.ReadInt32(header, 108), Marshal.ReadInt32(header, 112) });

            header = grey.MSBitmapV4Info;
            Assert.Equal(8, Marshal.ReadInt16(header, 14));
            Assert.Equal(grey.GetMSBitmapArray().Length, Marshal.ReadInt32(header, 20));
            // Offset 32 is the used-colour count, and palette entry 128 must be grey 128 in every
            // channel.
            Assert.Equal(256, Marshal.ReadInt32(header, 32));
            Assert.Equal(0x808080, Marshal.ReadInt32(header, 108 + 4 * 128));

            header = image.MSBitmapV4Info;
            Assert.NotEqual(IntPtr.Zero, header);
            Assert.Equal(24, Marshal.ReadInt16(header, 14));
            // Two rows of 5 colour pixels at 3 bytes each give 30 bytes, and the image size at
            // offset 20 must repeat that count.
            Assert.Equal(15 * 2, image.GetMSBitmapArray().Length);
            Assert.Equal(30, Marshal.ReadInt32(header, 20));
        }
    }

    [Fact]
    public void CharBufferAllocatesCopiesAndResets()
    {
        using (var buffer = new CharBuffer())
        {
            Assert.True(buffer.IsEmpty);
            Assert.True(CharBuffer.IsNullOrEmpty(buffer));
            Assert.Equal(IntPtr.Zero, buffer.Buffer);
            buffer.Alloc(3);
            Assert.Equal(3, buffer.Size);
            Marshal.Copy(new byte[] { 7, 8, 9 }, 0, buffer.Buffer, 3);
            Assert.Equal(new byte[] { 7, 8, 9 }, buffer.CopyArray());
            // After Reset the buffer counts as empty again, so copying it out gives an empty
            // array.
            buffer.Reset();
            Assert.True(CharBuffer.IsNullOrEmpty(buffer));
            Assert.Empty(buffer.CopyArray());
        }
        using (var copy = new CharBuffer(new byte[] { 1, 2 }))
            Assert.Equal(new byte[] { 1, 2 }, copy.CopyArray());
        // A null buffer counts as null-or-empty too.
        Assert.True(CharBuffer.IsNullOrEmpty(null));
    }
}
