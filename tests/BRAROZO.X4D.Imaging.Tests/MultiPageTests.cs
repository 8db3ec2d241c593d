/*
 * The constructor writes three pages to one TIFF: a bilevel, a grey and a color page built by
 * FileIOTests.Pattern. The tests then check that Images, MultiPageImport and MultiPageCache read
 * them back page for page. Each test instance owns its folder and pages, and Dispose frees the
 * pages before deleting the folder. AssertPages compares the page count and every page exactly.
 */
using System;
using System.IO;
using BRAROZO.X4D.Imaging;
using Xunit;

/// <summary>Multi-page collections, page-by-page import and the page cache.</summary>
public class MultiPageTests : IDisposable
{
    readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    readonly Images m_Pages = new Images();

    public MultiPageTests()
    {
        foreach (ImageType type in new[] { ImageType.ImageBin, ImageType.ImageGrey, ImageType.ImageColor })
            m_Pages.Add(FileIOTests.Pattern(type));
        m_Pages.WriteToTiffFile(PathOf("pages.tif"), null);
    }

    public void Dispose()
    {
        m_Pages.Dispose();
        Directory.Delete(m_Folder, true);
    }

    string PathOf(string name)
    {
        return Path.Combine(m_Folder, name);
    }

    void AssertPages(Images read)
    {
        Assert.Equal(m_Pages.Count, read.Count);
        for (int i = 0; i < read.Count; i++)
            FileIOTests.AssertSame(m_Pages[i], read[i]);
    }

    [Fact]
    public void ImagesWriteAndReadEveryPageInOrder()
    {
        var report = new MultipageReadWriteReport();
        using (var read = new Images())
        {
            read.Read(PathOf("pages.tif"), report);
            Assert.Equal(3, report.PageCount);
            AssertPages(read);

            // The inserted null is expected to be left out of the written TIFF, since the result
            // matches the three pages once the null is removed. Each Read replaces the earlier
            // contents, as the equal counts show.
            m_Pages.Items.Insert(1, null);
            using (CharBuffer buffer = m_Pages.WriteToTiffBuffer(new TiffParams { Compression = CompressionFormat.ComprLZW }))
                read.Read(buffer, report);
            m_Pages.Items.RemoveAt(1);
            AssertPages(read);

            read.Read(m_Pages.WriteToTiffArray(null), null);
            AssertPages(read);
        }
    }

    [Fact]
    public void EmptyCollectionIsRefusedAndJpegIsOnePage()
    {
        using (var empty = new Images())
        {
            // Writing an empty collection throws, and a JPEG file reads as one grey page.
            Assert.Throws<InvalidOperationException>(() => empty.WriteToTiffArray(null));
            m_Pages[1].WriteToJpegFile(PathOf("grey.jpg"), null);
            var report = new MultipageReadWriteReport();
            empty.Read(PathOf("grey.jpg"), report);
            Assert.Equal(1, report.PageCount);
            Assert.Equal(ImageType.ImageGrey, empty[0].ImageType);
        }
    }

    [Fact]
    public void ImportLoadsSinglePages()
    {
        using (var importer = new MultiPageImport())
        using (var page = new Image())
        {
            importer.Open(PathOf("pages.tif"));
            Assert.Equal(3, importer.PageCount);
            Assert.True(importer.IsTiff);
            // The reported TiffBinary matches the first page, the bilevel one.
            Assert.Equal(FileFormat.TiffBinary, importer.FileFormat);
            importer.LoadPage(2, page);
            FileIOTests.AssertSame(m_Pages[2], page);
            // Pages are numbered from 0, so 3 is past the end and leaves the reused image empty.
            importer.LoadPage(3, page);
            Assert.True(page.IsEmpty);

            m_Pages[2].WriteToJpegFile(PathOf("color.jpg"), null);
            importer.Open(PathOf("color.jpg"));
            Assert.Equal(1, importer.PageCount);
            Assert.False(importer.IsTiff);
            importer.LoadPage(0, page);
            Assert.Equal(ImageType.ImageColor, page.ImageType);
            importer.Reset();
            Assert.True(importer.IsEmpty);
        }
    }

    [Fact]
    public void CacheLoadsFlushesAndReloadsPages()
    {
        using (var cache = new MultiPageCache())
        {
            cache.Open(PathOf("pages.tif"));
            Assert.Equal(3, cache.PageCount);
            // Open leaves the pages unloaded until ObtainPage is called, and ObtainPage returns
            // null past the last page.
            Assert.True(cache.ImageList[1].IsEmpty);
            FileIOTests.AssertSame(m_Pages[1], cache.ObtainPage(1));
            Assert.Null(cache.ObtainPage(3));
            cache.ObtainPage(0);
            // Page 0 is emptied while page 1 stays loaded, and ObtainPage reloads page 0 from the
            // file.
            cache.FlushAllExcept(1);
            Assert.True(cache.ImageList[0].IsEmpty);
            Assert.False(cache.ImageList[1].IsEmpty);
            FileIOTests.AssertSame(m_Pages[0], cache.ObtainPage(0));
            // Page 1 was still held in memory, and it is expected to be returned after CloseFile.
            cache.CloseFile();
            FileIOTests.AssertSame(m_Pages[1], cache.ObtainPage(1));
            cache.Reset();
            Assert.Equal(0, cache.PageCount);
        }
    }
}
