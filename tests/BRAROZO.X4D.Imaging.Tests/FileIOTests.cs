/*
 * Round-trips small test images through TIFF and JPEG by file path, CharBuffer and byte array, and
 * checks format detection and the refusal of wrong input. Pattern builds the shared input, and the
 * other test classes reuse it. AssertSame compares type, size, resolution and pixel bytes, with a
 * per-byte tolerance for lossy JPEG. Files are written under fixed names in a folder owned by the
 * test instance.
 */
using System;
using System.IO;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Reading, writing and detecting TIFF and JPEG files and buffers.</summary>
public class FileIOTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets a fresh folder named by a new GUID.
    /// Dispose deletes that folder recursively with everything written to it.
    /// </summary>
    readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public void Dispose()
    {
        Directory.Delete(m_Folder, true);
    }

    string PathOf(string name)
    {
        return Path.Combine(m_Folder, name);
    }

    /// <summary>A 12 x 9 image of the type with a gradient, a black bar and 300 x 200 dpi.</summary>
    internal static Image Pattern(ImageType type)
    {
        var image = new Image();
        image.Create(12, 9, type);
        image.OverwriteImageResolution(300, 200);
        image.FillRectBlack(new System.Windows.Int32Rect(2, 1, 5, 3));
        if (type != ImageType.ImageBin)
        {
            // Every seventh byte of the default pixel array becomes i * 3 truncated to a byte, so
            // i = 98 gives 294, stored as 38. The bytes in between keep what Create and the fill
            // left. Bilevel images skip this step and keep only the black bar.
            byte[] pixels = image.GetPixelArray(image.DefaultPixelArrayFormat);
            for (int i = 0; i < pixels.Length; i += 7)
                pixels[i] = (byte)(i * 3);
            // The same size and 300 x 200 dpi are passed again, so the write-back keeps the
            // resolution set above.
            image.SetPixelArray(image.DefaultPixelArrayFormat, pixels, 12, 9, 300, 200);
        }
        return image;
    }

    internal static void AssertSame(ImageBase expected, ImageBase actual, int tolerance = 0)
    {
        Assert.Equal(expected.ImageType, actual.ImageType);
        Assert.Equal(expected.Size, actual.Size);
        Assert.Equal(expected.Resolution, actual.Resolution);
        // The actual image is read in the expected image's format, so both arrays share one
        // layout. A type mismatch has already failed the first assert.
        byte[] a = expected.GetPixelArray(expected.DefaultPixelArrayFormat), b = actual.GetPixelArray(expected.DefaultPixelArrayFormat);
        for (int i = 0; i < a.Length; i++)
            Assert.True(Math.Abs(a[i] - b[i]) <= tolerance, "byte " + i + ": " + a[i] + " against " + b[i]);
    }

    [Theory]
    [InlineData(ImageType.ImageBin)]
    [InlineData(ImageType.ImageGrey)]
    [InlineData(ImageType.ImageColor)]
    public void TiffIsReadFromFileAndBufferAsWritten(ImageType type)
    {
        using (Image image = Pattern(type))
        using (var fromFile = new Image())
        using (var fromBuffer = new Image())
        {
            // With default settings, the images read back from the file and from its raw bytes
            // must match exactly, at tolerance zero.
            image.WriteToFile(PathOf("page.tif"));
            fromFile.ReadFromFile(PathOf("page.tif"));
            AssertSame(image, fromFile);
            fromBuffer.ReadFromBuffer(File.ReadAllBytes(PathOf("page.tif")));
            AssertSame(image, fromBuffer);
        }
    }

    [Fact]
    public void JpegIsReadFromFileAndBufferCloseToWhatWasWritten()
    {
        using (Image grey = Pattern(ImageType.ImageGrey))
        using (var color = new ImageColor())
        using (var readGrey = new ImageGrey())
        using (var readColor = new Image())
        {
            // Quality 100 is still lossy, so 8 is allowed per byte. The grey file is read into an
            // ImageGrey with JpegGrey requested.
            grey.WriteToJpegFile(PathOf("grey.jpg"), new JpegParams { Quality = 100 });
            readGrey.ReadFromFile(PathOf("grey.jpg"), FileFormat.JpegGrey);
            AssertSame(grey, readGrey, 8);

            // A 16 x 16 color image with its left half black goes through a byte array instead of
            // a file.
            color.Create(16, 16);
            color.OverwriteImageResolution(96, 96);
            color.FillRectBlack(new System.Windows.Int32Rect(0, 0, 8, 16));
            readColor.ReadFromBuffer(color.WriteToJpegArray(new JpegParams { Quality = 100 }));
            AssertSame(color, readColor, 8);
        }
    }

    [Fact]
    public void FileOfAnotherTypeOrFormatIsRefused()
    {
        File.WriteAllText(PathOf("text.tif"), "not an image");
        using (Image grey = Pattern(ImageType.ImageGrey))
        using (var bin = new ImageBin())
        using (var image = new Image())
        {
            grey.WriteToTiffFile(PathOf("grey.tif"));
            // Reading a grey TIFF into an ImageBin must throw and leave it empty. Text bytes and a
            // three-byte buffer are refused as well.
            Assert.Throws<InvalidOperationException>(() => bin.ReadFromFile(PathOf("grey.tif")));
            Assert.Throws<InvalidOperationException>(() => image.ReadFromFile(PathOf("text.tif")));
            Assert.Throws<InvalidOperationException>(() => image.ReadFromBuffer(new byte[] { 1, 2, 3 }));
            Assert.True(bin.IsEmpty);
        }
    }

    [Theory]
    [InlineData(ImageType.ImageBin, CompressionFormat.ComprDefault)]
    [InlineData(ImageType.ImageBin, CompressionFormat.ComprNONE)]
    [InlineData(ImageType.ImageBin, CompressionFormat.ComprLZW)]
    [InlineData(ImageType.ImageBin, CompressionFormat.ComprZLIB)]
    [InlineData(ImageType.ImageBin, CompressionFormat.BinRLE1D)]
    [InlineData(ImageType.ImageBin, CompressionFormat.BinCCITTFax3)]
    [InlineData(ImageType.ImageBin, CompressionFormat.ComprJPEG)]
    [InlineData(ImageType.ImageGrey, CompressionFormat.ComprLZW)]
    [InlineData(ImageType.ImageGrey, CompressionFormat.BinCCITTFax4)]
    [InlineData(ImageType.ImageColor, CompressionFormat.ComprNONE)]
    [InlineData(ImageType.ImageColor, CompressionFormat.ComprZLIB)]
    public void TiffWithEachCompressionReadsBackEqual(ImageType type, CompressionFormat compression)
    {
        // The ZLIB level is set for every case but matters only for ZLIB. Every pair must read
        // back exactly, even bilevel with JPEG compression or grey with CCITT Fax 4.
        var tiffParams = new TiffParams { Compression = compression, ZLibCompressionLevel = 9 };
        using (Image image = Pattern(type))
        using (var fromFile = new Image())
        using (var fromBuffer = new Image())
        using (var fromArray = new Image())
        {
            image.WriteToTiffFile(PathOf("page.tif"), tiffParams);
            fromFile.ReadFromFile(PathOf("page.tif"), FileFormat.Any);
            AssertSame(image, fromFile);
            // AssertSame runs after the CharBuffer is disposed, so the image read from it must
            // hold its own pixels.
            using (CharBuffer buffer = image.WriteToTiffBuffer(tiffParams))
                fromBuffer.ReadFromBuffer(buffer);
            AssertSame(image, fromBuffer);
            fromArray.ReadFromBuffer(image.WriteToTiffArray(tiffParams));
            AssertSame(image, fromArray);
        }
    }

    [Fact]
    public void JpegCompressedTiffReadsBackClose()
    {
        using (Image image = Pattern(ImageType.ImageColor))
        using (var read = new Image())
        {
            read.ReadFromBuffer(image.WriteToTiffArray(new TiffParams { Compression = CompressionFormat.ComprJPEG, JpegQuality = 100 }));
            // JPEG compression inside TIFF is lossy, hence a tolerance of 12.
            AssertSame(image, read, 12);
        }
    }

    [Fact]
    public void Jpeg2000IsRefused()
    {
        using (Image image = Pattern(ImageType.ImageGrey))
            Assert.Throws<InvalidOperationException>(() => image.WriteToTiffArray(new TiffParams { Compression = CompressionFormat.COMPRJP2KLOSSLESS }));
    }

    [Fact]
    public void LowerJpegQualityGivesSmallerFiles()
    {
        using (Image image = Pattern(ImageType.ImageColor))
        {
            // Create replaces the pattern with a 64 x 64 image. Each bar starts at y = 64 - i with
            // height i, so it reaches the bottom edge, and the bars grow taller to the right.
            image.Create(64, 64);
            for (int i = 0; i < 64; i += 3)
                image.FillRectBlack(new System.Windows.Int32Rect(i, 64 - i, 2, i));
            byte[] high = image.WriteToJpegArray(new JpegParams { Quality = 95 });
            image.WriteToJpegFile(PathOf("low.jpg"), new JpegParams { Quality = 20 });
            Assert.True(new FileInfo(PathOf("low.jpg")).Length < high.Length);
            using (var read = new ImageColor())
            {
                read.ReadFromBuffer(high);
                // The quality-95 array is read back with a tolerance of 40.
                AssertSame(image, read, 40);
            }
        }
    }

    [Fact]
    public void BilevelJpegIsWrittenAsGrey()
    {
        using (Image image = Pattern(ImageType.ImageBin))
        using (var read = new Image())
        {
            // A null parameter object is accepted. The grey rows here are 12 bytes, so index 15 is
            // column 3 of row 1, inside the bar at x 2 to 6 and y 1 to 3, while index 0 lies
            // outside it.
            read.ReadFromBuffer(image.WriteToJpegArray(null));
            Assert.Equal(ImageType.ImageGrey, read.ImageType);
            byte[] pixels = read.GetPixelArray(PixelArrayFormat.G_ALIGN_4_LE_L2R);
            Assert.True(pixels[12 + 3] < 40 && pixels[0] > 215);
        }
    }

    [Fact]
    public void DetectsEachFormatAndItsBits()
    {
        // Color files are expected as TiffAny or JpegAny at 24 bits, and plain text as Any with 0
        // bits. No bilevel JPEG is written.
        var expected = new[]
        {
            Tuple.Create("bin.tif", FileFormat.TiffBinary, 1),
            Tuple.Create("grey.tif", FileFormat.TiffGrey, 8),
            Tuple.Create("color.tif", FileFormat.TiffAny, 24),
            Tuple.Create("grey.jpg", FileFormat.JpegGrey, 8),
            Tuple.Create("color.jpg", FileFormat.JpegAny, 24),
            Tuple.Create("text.txt", FileFormat.Any, 0),
        };
        foreach (ImageType type in new[] { ImageType.ImageBin, ImageType.ImageGrey, ImageType.ImageColor })
            using (Image image = Pattern(type))
            {
                image.WriteToTiffFile(PathOf(type == ImageType.ImageBin ? "bin.tif" : type == ImageType.ImageGrey ? "grey.tif" : "color.tif"));
                if (type != ImageType.ImageBin)
                    image.WriteToJpegFile(PathOf(type == ImageType.ImageGrey ? "grey.jpg" : "color.jpg"), null);
            }
        File.WriteAllText(PathOf("text.txt"), "plain text");
        foreach (var file in expected)
            using (var detector = new ImageFormatDetector(PathOf(file.Item1)))
            {
                // The detector, the static Images.DetectFileFormat and the Image method must all
                // agree.
                Assert.Equal(file.Item2, detector.FileFormat);
                Assert.Equal(file.Item3, detector.BitsPerPixel);
                Assert.Equal(file.Item1.EndsWith(".tif"), detector.IsTiff);
                Assert.Equal(file.Item1.EndsWith(".jpg"), detector.IsJpeg);
                Assert.Equal(file.Item2, Images.DetectFileFormat(PathOf(file.Item1)));
                Assert.Equal(file.Item2, new Image().DetectFileFormat(PathOf(file.Item1)));
            }
    }
}
