/*
 * Checks scaling and rotation on tiny grey, bilevel and color images whose expected pixels can be
 * worked out by hand. Scaling covers area averaging, nearest-pixel choice and enlargement.
 * Rotation covers exact quarter turns, other angles into a bounding box, the sigma tolerance near
 * quarter turns, and cropping to ink. ByteArrays.Take cuts a result down to its leading bytes for
 * comparison.
 */
using System.Windows;
using BRAROZO.X4D.Base;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Scaling and rotation.</summary>
public class ScaleRotateTests
{
    static byte[] Pixels(ImageBase image)
    {
        return image.GetPixelArray(image.DefaultPixelArrayFormat);
    }

    [Fact]
    public void GreyScalesByNearestPixelOrAreaAverage()
    {
        using (var grey = new ImageGrey())
        {
            grey.SetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R, new byte[] { 0, 100, 200, 255, 50, 150, 250, 5 }, 4, 2, 300, 300);
            using (ImageBase half = grey.GetScaledImage(0.5))
            using (ImageBase nearest = grey.GetScaledImage(0.5, 0.5, ScaleType.ScaleDilate))
            using (ImageBase twice = grey.GetScaledImage(2, 2, InterpolationMode.Fant))
            {
                Assert.Equal(new Int2D(2, 1), half.Size);
                // Averaging 2 x 2 blocks gives (0 + 100 + 50 + 150) / 4 = 75 and (200 + 255 + 250
                // + 5) / 4 = 177.5, stored as 178. Halving also halves the 300 dpi.
                Assert.Equal(new byte[] { 75, 178, 0, 0 }, Pixels(half));
                Assert.Equal(150, half.XResolution);
                // ScaleDilate keeps the bottom-right pixel of each block here, 150 and 5.
                Assert.Equal(new byte[] { 150, 5, 0, 0 }, Pixels(nearest));
                Assert.Equal(new Int2D(8, 4), twice.Size);
                // Doubling repeats each pixel, and Fant gives the same array as NearestNeighbor.
                Assert.Equal(new byte[] { 0, 0, 100, 100, 200, 200, 255, 255 }, Pixels(twice).Take(8));
                Assert.Equal(Pixels(twice), Pixels(grey.GetScaledImage(2, 2, InterpolationMode.NearestNeighbor)));
            }
        }
    }

    [Fact]
    public void BilevelIsBlackWhereAtLeastHalfTheAreaIsBlack()
    {
        using (var image = new Image())
        {
            // Row 0 is 1,0,1,0,1,1 and row 1 is 1,1,0,0,0,0. Averaging counts 3, 1 and 2 black
            // pixels per block, so blocks at least half black give 1,0,1 (0xA0). Nearest keeps the
            // bottom-right pixels 1,0,0.
            image.SetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R, new byte[] { 0xAC, 0, 0xC0, 0 }, 6, 2, 0, 0);
            using (ImageBase half = image.GetScaledImage(0.5, 0.5, ScaleType.ScaleAverage))
            using (ImageBase nearest = image.GetScaledImage(0.5, 0.5, InterpolationMode.NearestNeighbor))
            using (ImageBase twice = image.GetScaledImage(2, 2, InterpolationMode.HighQuality))
            {
                Assert.Equal(ImageType.ImageBin, half.ImageType);
                Assert.Equal(new byte[] { 0xA0, 0 }, half.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
                Assert.Equal(new byte[] { 0x80, 0 }, nearest.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
                // Doubling turns 101011 into 110011001111, stored as 0xCC, 0xF0, and each row
                // appears twice.
                Assert.Equal(new byte[] { 0xCC, 0xF0, 0xCC, 0xF0, 0xF0, 0, 0xF0, 0 }, twice.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
            }
        }
    }

    [Fact]
    public void ColorScalesEachChannel()
    {
        using (var color = new ImageColor())
        {
            color.SetPixelArray(PixelArrayFormat.Color_RGB, new byte[] { 200, 0, 0, 0, 0, 100, 0, 40, 0, 0, 0, 0 }, 2, 2, 0, 0);
            // Each channel is averaged: 200/4 = 50, 40/4 = 10 and 100/4 = 25. Nearest takes the
            // black bottom-right pixel.
            Assert.Equal(new byte[] { 50, 10, 25 }, Pixels(color.GetScaledImage(0.5)));
            Assert.Equal(new byte[] { 0, 0, 0 }, Pixels(color.GetScaledImage(0.5, 0.5, InterpolationMode.NearestNeighbor)));
            using (ImageBase twice = color.GetScaledImage(2))
            {
                Assert.Equal(new Int2D(4, 4), twice.Size);
                Assert.Equal(new byte[] { 200, 0, 0, 200, 0, 0, 0, 0, 100, 0, 0, 100 }, Pixels(twice).Take(12));
            }
        }
    }

    [Fact]
    public void QuarterTurnsMovePixelsExactly()
    {
        using (var grey = new ImageGrey())
        using (var bin = new ImageBin())
        using (var image = new Image())
        {
            grey.SetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R, new byte[] { 1, 2, 3, 0, 4, 5, 6, 0 }, 3, 2, 100, 200);
            using (ImageBase turned = grey.GetRotatedImage(90, null))
            {
                Assert.Equal(new Int2D(2, 3), turned.Size);
                // A 90-degree turn is counterclockwise, so the right column 3,6 becomes the top
                // row and the resolutions swap. A turn of -90 goes the other way.
                Assert.Equal(new byte[] { 3, 6, 0, 0, 2, 5, 0, 0, 1, 4, 0, 0 }, Pixels(turned));
                Assert.Equal(new Double2D(200, 100), turned.Resolution);
            }
            Assert.Equal(new byte[] { 6, 5, 4, 0, 3, 2, 1, 0 }, Pixels(grey.GetRotatedImage(180, new ImageRotationParams())));
            Assert.Equal(new byte[] { 4, 1, 0, 0, 5, 2, 0, 0, 6, 3, 0, 0 }, Pixels(grey.GetRotatedImage(-90, null)));

            bin.SetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R, new byte[] { 0x80, 0, 0x20, 0 }, 3, 2, 0, 0);
            // The bilevel pixels at (0, 0) and (2, 1) land at (0, 2) and (1, 0), stored as 0x80
            // and 0x40.
            Assert.Equal(new byte[] { 0x40, 0, 0, 0, 0x80, 0 }, bin.GetRotatedImage(90, null).GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));

            image.SetPixelArray(PixelArrayFormat.Color_RGB, new byte[] { 1, 2, 3, 4, 5, 6 }, 2, 1, 0, 0);
            // 90.01 lies within the default sigma of 0.02, so the turn is exact.
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3 }, Pixels(image.GetRotatedImage(90.01, null)));
        }
    }

    [Fact]
    public void OtherAnglesTurnIntoTheBoundingBoxWithWhiteCorners()
    {
        foreach (InterpolationMode mode in new[] { InterpolationMode.NearestNeighbor, InterpolationMode.HighQuality })
            using (var grey = new ImageGrey())
            {
                grey.Create(40, 20);
                grey.FillBlack();
                using (ImageBase turned = grey.GetRotatedImage(30, new ImageRotationParams { InterpolationQuality = mode }))
                {
                    // At 30 degrees a 40 x 20 image needs about 44.6 x 37.3 pixels, expected as 45
                    // x 37. The corners fall outside the turned image and are white, while the
                    // centre at (22, 18) is black.
                    Assert.Equal(new Int2D(45, 37), turned.Size);
                    byte[] pixels = Pixels(turned);
                    int stride = turned.Stride;
                    Assert.Equal(new byte[] { 255, 255, 255, 255, 0 }, new[] { pixels[0], pixels[44], pixels[36 * stride], pixels[36 * stride + 44], pixels[18 * stride + 22] });
                }
            }
    }

    [Fact]
    public void AnglesWithinSigmaOfAQuarterTurnAreExact()
    {
        using (var grey = new ImageGrey())
        {
            byte[] pattern = { 10, 60, 110, 160, 210, 0, 50, 100 };
            grey.SetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R, pattern, 4, 2, 0, 0);
            // 0.01 degrees is within the default sigma, and 1 degree is within a sigma of 2, so
            // both leave the pixels unchanged. 1 degree with the default sigma does change them.
            Assert.Equal(pattern, Pixels(grey.GetRotatedImage(0.01, null)));
            Assert.Equal(pattern, Pixels(grey.GetRotatedImage(1, new ImageRotationParams { SigmaAngleDegree = 2 })));
            Assert.NotEqual(pattern, Pixels(grey.GetRotatedImage(1, null)));
        }
    }

    [Fact]
    public void CropToInkCropsBilevelToItsBlackPixels()
    {
        using (var bin = new ImageBin())
        {
            bin.Create(20, 10);
            bin.FillRectBlack(new Int32Rect(5, 2, 4, 3));
            var crop = new ImageRotationParams { CropToInk = true };
            // The 4 x 3 black block turns into 3 x 4, and CropToInk trims the result to it, giving
            // 0xE0 per row. Without it the full 10 x 20 turn comes back.
            using (ImageBase turned = bin.GetRotatedImage(90, crop))
            {
                Assert.Equal(new Int2D(3, 4), turned.Size);
                Assert.Equal(new byte[] { 0xE0, 0, 0xE0, 0, 0xE0, 0, 0xE0, 0 }, turned.GetPixelArray(PixelArrayFormat.B_ALIGN_2_LE_L2R));
            }
            Assert.Equal(new Int2D(10, 20), bin.GetRotatedImage(90, null).Size);
        }
    }
}

static class ByteArrays
{
    /// <summary>
    /// Returns the first count bytes as a new array, or the whole array if it is shorter. With no
    /// System.Linq using in this file, the Take calls above resolve to this method.
    /// </summary>
    public static byte[] Take(this byte[] bytes, int count)
    {
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(bytes, count));
    }
}
