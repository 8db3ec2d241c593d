/*
 * Checks how ImageDisplay turns an image size and a display size into scale factors for each
 * ImageFit mode, how it maps points and rectangles between image and display, and how zoom
 * overrides the fit. It also checks that the parameter classes return to their defaults on Reset
 * and raise PropertyChanged only for real changes. Each test builds its own objects, so no state
 * is shared.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BRAROZO.X4D.Base;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Display mapping and parameter objects.</summary>
public class DisplayAndParamsTests
{
    [Fact]
    public void DisplayScalesMapsAndZooms()
    {
        using (var display = new ImageDisplay())
        {
            Assert.Equal(new Double2D(1, 1), display.GetScaleFactors());
            display.Image.Create(1600, 1000, ImageType.ImageGrey);
            display.Width = 800;
            display.Height = 600;
            // A 1600 x 1000 image in an 800 x 600 display gives a width ratio of 800/1600 = 0.5
            // and a height ratio of 600/1000 = 0.6. The uniform modes use one ratio for both axes,
            // while FitFill keeps both.
            var expected = new Dictionary<ImageFit, Double2D>
            {
                { ImageFit.FitNone, new Double2D(1, 1) },
                { ImageFit.FitWidth, new Double2D(0.5, 0.5) },
                { ImageFit.FitHeight, new Double2D(0.6, 0.6) },
                { ImageFit.FitMaxDimension, new Double2D(0.5, 0.5) },
                { ImageFit.FitMinDimension, new Double2D(0.6, 0.6) },
                { ImageFit.FitFill, new Double2D(0.5, 0.6) },
            };
            foreach (var fit in expected)
            {
                display.ImageFit = fit.Key;
                Assert.Equal(fit.Value, display.GetScaleFactors());
            }

            // The loop leaves ImageFit at FitFill, the last entry. The 800 x 500 area is 100
            // pixels shorter than 600, and the expected vertical offset of 50 is half of that.
            display.UpdateVirtualDisplaySize(800, 500);
            Assert.Equal(new[] { 800, 600, 0, 50 }, new[] { display.VirtualWidth, display.VirtualHeight, display.MSBitmapOffsetX, display.MSBitmapOffsetY });
            // The expected values match halving both coordinates and adding the 50-pixel offset to
            // y: 100 * 0.5 + 50 = 100. A 200 x 100 rectangle becomes 100 x 50, and the ToImage
            // calls invert these exactly.
            Assert.Equal(new Int2D(50, 100), display.PointToDisplay(new Int2D(100, 100)));
            Assert.Equal(new Int2D(100, 100), display.PointToImage(new Int2D(50, 100)));
            Assert.Equal(new Int32Rect(50, 100, 100, 50), display.RectToDisplay(new Int32Rect(100, 100, 200, 100)));
            Assert.Equal(new Int32Rect(100, 100, 200, 100), display.RectToImage(new Int32Rect(50, 100, 100, 50)));

            // Turning zoom on before setting Zoom is expected to give 0.5 on both axes. A zero
            // zoom is refused, and turning zoom off brings back the FitFill factors.
            display.ZoomActivated = true;
            Assert.Equal(new Double2D(0.5, 0.5), display.GetScaleFactors());
            display.Zoom = 2;
            Assert.Equal(new Double2D(2, 2), display.GetScaleFactors());
            Assert.Throws<InvalidOperationException>(() => display.Zoom = 0);
            display.ZoomActivated = false;
            Assert.Equal(new Double2D(0.5, 0.6), display.GetScaleFactors());
        }
    }

    [Fact]
    public void ParameterObjectsResetToTheirDefaults()
    {
        // GetQualityForCurrentFormat reports the JPEG quality under JPEG compression and the zlib
        // level under ZLIB. After Reset the default compression reports -1.
        var tiff = new TiffParams { Compression = CompressionFormat.ComprJPEG, JpegQuality = 40, ZLibCompressionLevel = 6 };
        Assert.Equal(40, tiff.GetQualityForCurrentFormat());
        tiff.Compression = CompressionFormat.ComprZLIB;
        Assert.Equal(6, tiff.GetQualityForCurrentFormat());
        tiff.Reset();
        Assert.Equal(new object[] { CompressionFormat.ComprDefault, 75, -1 }, new object[] { tiff.Compression, tiff.JpegQuality, tiff.GetQualityForCurrentFormat() });

        var jpeg = new JpegParams { Quality = 10 };
        jpeg.Reset();
        Assert.Equal(JpegParams.DefaultQuality, jpeg.Quality);

        var rotation = new ImageRotationParams();
        Assert.Equal(InterpolationMode.HighQuality, rotation.InterpolationQuality);
        Assert.Equal(0.02, rotation.SigmaAngleDegree);
    }

    [Fact]
    public void PropertyChangedIsRaisedOnlyForChangedValues()
    {
        var dropout = new ColorDropoutParams();
        var changed = new List<string>();
        dropout.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        // The second assignment of the same hue raises nothing. Reset is expected to raise
        // IsEnabled before Hue.
        dropout.Hue = ColorDropoutParams.HueGreen;
        dropout.Hue = ColorDropoutParams.HueGreen;
        dropout.IsEnabled = true;
        dropout.Reset();
        Assert.Equal(new[] { "Hue", "IsEnabled", "IsEnabled", "Hue" }, changed);
        Assert.Equal(ColorDropoutParams.DefaultHue, dropout.Hue);

        var binarization = new BinarizationParams();
        changed.Clear();
        binarization.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        binarization.WindowWidth = 10;
        binarization.FixedThreshold = 99;
        binarization.Method = BinarizationParams.BinarizationMethod.Otsu;
        changed.Clear();
        // Reset is expected to raise only WindowWidth, although FixedThreshold and Method also go
        // back to their defaults, as the asserts below show.
        binarization.Reset();
        Assert.Equal(new[] { "WindowWidth" }, changed);
        Assert.Equal(BinarizationParams.DefaultFixedThreshold, binarization.FixedThreshold);
        Assert.Equal(BinarizationParams.BinarizationMethod.Fixed, binarization.Method);
    }
}
