/*
 * Checks the Image model: creating and resetting each type, row padding in strides and pixel
 * arrays, and refusal of mismatched formats. It also covers resolution handling, copies, shared
 * handles and clipped fills. Image takes its type from Create or SetPixelArray, while ImageBin,
 * ImageGrey and ImageColor have fixed types. Pixel arrays are the common way to inspect pixels.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using BRAROZO.X4D.Base;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Creating and emptying images, pixel arrays, resolution, copies and sharing, fills.</summary>
public class ImageModelTests
{
    [Fact]
    public void CreateAndEmptyEachType()
    {
        using (var image = new Image())
        {
            Assert.True(image.IsEmpty);
            // An Image with no type yet refuses Create without an ImageType.
            Assert.Throws<InvalidOperationException>(() => image.Create(4, 3));
            image.Create(new Int2D(10, 3), ImageType.ImageBin);
            Assert.Equal(new Int2D(10, 3), image.Size);
            Assert.Equal(1, image.BitsPerPixel);
            // Rows are padded to four bytes, so 10 bilevel pixels need 2 bytes but are stored in
            // 4.
            Assert.Equal(4, image.Stride);
            Assert.NotEqual(IntPtr.Zero, image.BackBuffer);
            image.Reset();
            Assert.True(ImageBase.IsNullOrEmpty(image));
            Assert.Equal(ImageType.ImageNone, image.ImageType);
            Assert.Equal(IntPtr.Zero, image.BackBuffer);
        }
        using (var grey = new ImageGrey())
        using (var color = new ImageColor())
        {
            grey.Create(5, 2);
            color.Create(new Int2D(5, 2));
            // Five grey pixels take 5 bytes, padded to 8. Five color pixels take 15 bytes, padded
            // to 16. After Reset the stride is 0.
            Assert.Equal(new[] { 8, 8 }, new[] { grey.BitsPerPixel, grey.Stride });
            Assert.Equal(new[] { 24, 16 }, new[] { color.BitsPerPixel, color.Stride });
            Assert.False(grey.IsEmpty);
            color.Reset();
            Assert.True(color.IsEmpty);
            Assert.Equal(0, color.Stride);
        }
        Assert.True(ImageBase.IsNullOrEmpty(null));
    }

    [Fact]
    public void PixelArraysRoundTripInEveryFormat()
    {
        using (var image = new Image())
        {
            // B_ALIGN_2 holds each 10-pixel row in 2 bytes, with 0xC0 setting its last two pixels,
            // and B_ALIGN_4 adds two zero bytes per row. SetPixelArray takes the image type from
            // the format.
            byte[] bilevel = { 0xA5, 0xC0, 0xFF, 0x40 };
            image.SetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R, bilevel, 10, 2, 0, 0);
            Assert.Equal(ImageType.ImageBin, image.ImageType);
            Assert.Equal(bilevel, image.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
            Assert.Equal(new byte[] { 0xA5, 0xC0, 0, 0, 0xFF, 0x40, 0, 0 }, image.GetPixelArray(PixelArrayFormat.B_ALIGN_4_LE_L2R));

            // Three grey pixels fill 3 bytes of each 4-byte row. The Color_RGB rows of 2 pixels
            // take 6 bytes with no padding.
            byte[] grey = { 0, 128, 255, 0, 10, 20, 30, 0 };
            image.SetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R, grey, 3, 2, 0, 0);
            Assert.Equal(ImageType.ImageGrey, image.ImageType);
            Assert.Equal(grey, image.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));

            byte[] rgb = { 255, 0, 0, 0, 255, 0, 0, 0, 255, 1, 2, 3 };
            image.SetPixelArray(PixelArrayFormat.Color_RGB, rgb, 2, 2, 0, 0);
            Assert.Equal(ImageType.ImageColor, image.ImageType);
            Assert.Equal(rgb, image.GetPixelArray(PixelArrayFormat.Color_RGB));
        }
    }

    [Fact]
    public void PixelFormatOfAnotherTypeOrTooShortIsRefused()
    {
        using (var bin = new ImageBin())
        using (var grey = new ImageGrey())
        using (var color = new ImageColor())
        {
            bin.Create(8, 8);
            grey.Create(8, 8);
            color.Create(8, 8);
            Assert.Throws<InvalidOperationException>(() => bin.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));
            Assert.Throws<InvalidOperationException>(() => grey.GetPixelArray(PixelArrayFormat.B_ALIGN_4_LE_L2R));
            Assert.Throws<InvalidOperationException>(() => color.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));
            Assert.Throws<InvalidOperationException>(() => grey.SetPixelArray(PixelArrayFormat.Color_RGB, new byte[12], 2, 2, 0, 0));
            // An 8 x 2 bilevel image in B_ALIGN_4 needs 8 bytes, so 7 is too short. The refused
            // calls leave the 8 x 8 sizes in place.
            Assert.Throws<InvalidOperationException>(() => bin.SetPixelArray(PixelArrayFormat.B_ALIGN_4_LE_L2R, new byte[7], 8, 2, 0, 0));
            Assert.Equal(8, grey.Width);
            Assert.Equal(8, bin.Height);
        }
    }

    [Fact]
    public void ResolutionIsSetOverwrittenAndPreserved()
    {
        using (var image = new Image())
        {
            image.Create(4, 4, ImageType.ImageGrey);
            Assert.Equal(new Double2D(0, 0), image.Resolution);
            image.XResolution = 300;
            image.YResolution = 150;
            Assert.Equal(new Double2D(300, 150), image.Resolution);
            image.Resolution = new Double2D(72, 96);
            Assert.Equal(96, image.YResolution);
            // Disposing PreserveResolution puts back 72 x 96, undoing the overwrite made inside
            // its scope.
            using (new PreserveResolution(image))
                image.OverwriteImageResolution(1, 2);
            Assert.Equal(new Double2D(72, 96), image.Resolution);
        }
        using (var bin = new ImageBin())
        {
            bin.Create(4, 4);
            // Unlike the grey case, the value written inside the scope is expected to stay.
            using (new PreserveResolution(bin))
                bin.OverwriteImageResolution(200, 200);
            Assert.Equal(200, bin.XResolution);
        }
    }

    [Fact]
    public void CopiesAreIndependentAndSharedImagesOutliveTheirSource()
    {
        using (var image = new Image())
        {
            image.SetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 4, 2, 300, 300);
            using (var copy = image.Copy())
            {
                copy.FillBlack();
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, image.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));
                Assert.Equal(300, copy.XResolution);
            }
            // The rectangle is clipped to the 4 x 2 image. Its columns become 2 and 3 and its rows
            // become row 0 alone, giving 2 x 1 holding 3 and 4 plus two padding bytes.
            using (var rect = image.CopyRect(new Int32Rect(2, -1, 5, 2)))
            {
                Assert.Equal(new Int2D(2, 1), rect.Size);
                Assert.Equal(new byte[] { 3, 4, 0, 0 }, rect.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));
            }
            // A grey image gives no shared bilevel image. The shared grey image holds the same
            // handle and still reads the pixels after the source is disposed.
            Assert.Null(image.CreateSharedImageBin());
            ImageGrey shared = image.CreateSharedImageGrey();
            Assert.Equal(image.HImage, shared.HImage);
            image.Dispose();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, shared.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R));
            using (Image viewed = Image.CreateShared(shared))
            using (var other = new ImageGrey())
            {
                shared.Dispose();
                Assert.Equal(ImageType.ImageGrey, viewed.ImageType);
                // Assigning HImage makes other see the same pixels. A white pixel written through
                // viewed therefore reads as 255 from other, even after shared is disposed.
                other.HImage = viewed.HImage;
                viewed.FillRectWhite(new Int32Rect(0, 0, 1, 1));
                Assert.Equal(255, other.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R)[0]);
            }
        }
    }

    [Fact]
    public void FillsAreClippedToTheImage()
    {
        using (var bin = new ImageBin())
        using (var color = new ImageColor())
        {
            bin.Create(10, 2);
            bin.FillBlack();
            // Black pixels are one bits, and the padding bits stay zero.
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0xFF, 0xC0 }, bin.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
            // Clipped to columns 7 to 9 of row 1, the fill clears the last bit of 0xFF and both
            // bits of 0xC0.
            bin.FillRectWhite(new Int32Rect(7, 1, 100, 100));
            Assert.Equal(new byte[] { 0xFF, 0xC0, 0xFE, 0x00 }, bin.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
            bin.FillWhite();
            // Clipped to the image, this rectangle covers only pixel (0, 0), so only the top bit
            // of row 0 is set.
            bin.FillRectBlack(new Int32Rect(-3, -3, 4, 4));
            Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, bin.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));

            color.Create(2, 1);
            // A new ImageColor starts white.
            Assert.Equal(new byte[] { 255, 255, 255, 255, 255, 255 }, color.GetPixelArray(PixelArrayFormat.Color_RGB));
            color.FillRectBlack(new Int32Rect(1, 0, 1, 1));
            Assert.Equal(new byte[] { 255, 255, 255, 0, 0, 0 }, color.GetPixelArray(PixelArrayFormat.Color_RGB));
        }
    }
}
