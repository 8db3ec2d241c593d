using System;
using BRAROZO.X4D.Imaging;

/// <summary>
/// Reads a TIFF or JPEG file, prints what it holds, and writes it again as OUT.tif and OUT.jpg.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example IN OUT");
            return 2;
        }
        using (Image image = new Image())
        {
            image.ReadFromFile(args[0]);
            Console.WriteLine("format:     " + Images.DetectFileFormat(args[0]));
            Console.WriteLine("type:       " + image.ImageType);
            Console.WriteLine("size:       " + image.Width + " x " + image.Height);
            Console.WriteLine("resolution: " + image.XResolution + " x " + image.YResolution + " dpi");
            image.WriteToTiffFile(args[1] + ".tif");
            image.WriteToJpegFile(args[1] + ".jpg", new JpegParams());
            Console.WriteLine("written:    " + args[1] + ".tif, " + args[1] + ".jpg");
        }
        return 0;
    }
}
