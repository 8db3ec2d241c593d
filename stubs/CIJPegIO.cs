// Stands in for the native imaging core, which is not part of this repository: its JPEG input
// and output, done here through BitMiracle.LibJpeg.NET.
using System;
using System.IO;
using BitMiracle.LibJpeg.Classic;

namespace BRAROZO.X4D.Imaging
{
    internal static unsafe class CIJPegIO
    {
        public enum EJPegType { JPEG_NONE, JPEG_GREY, JPEG_RGB }

        static jpeg_decompress_struct ReadHeader(CECCharBuffer* buffer)
        {
            jpeg_decompress_struct decompressor = new jpeg_decompress_struct();
            decompressor.jpeg_stdio_src(new MemoryStream(buffer->ToArray()));
            decompressor.jpeg_read_header(true);
            return decompressor;
        }

        /// <summary>Grey or RGB for a JPEG of one or three components, else none.</summary>
        public static EJPegType JpegType(CECCharBuffer* buffer)
        {
            if (buffer == null || buffer->Size < 2 || buffer->Buffer[0] != 0xFF || buffer->Buffer[1] != 0xD8)
                return EJPegType.JPEG_NONE;
            try
            {
                int components = ReadHeader(buffer).Num_components;
                return components == 1 ? EJPegType.JPEG_GREY : components == 3 ? EJPegType.JPEG_RGB : EJPegType.JPEG_NONE;
            }
            catch (Exception)
            {
                return EJPegType.JPEG_NONE;
            }
        }

        /// <summary>Reads a grey or colour image, its density as resolution in dots per inch.</summary>
        public static CIImageData* Read(CECCharBuffer* buffer)
        {
            jpeg_decompress_struct decompressor = ReadHeader(buffer);
            decompressor.Out_color_space = decompressor.Num_components == 1 ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
            decompressor.jpeg_start_decompress();
            CIImageData* image = CIImageData.New(decompressor.Output_width, decompressor.Output_height, decompressor.Output_components * 8);
            byte[][] row = jpeg_common_struct.AllocJpegSamples(decompressor.Output_width * decompressor.Output_components, 1);
            while (decompressor.Output_scanline < decompressor.Output_height)
            {
                int y = decompressor.Output_scanline;
                decompressor.jpeg_read_scanlines(row, 1);
                System.Runtime.InteropServices.Marshal.Copy(row[0], 0, new IntPtr(image->Pixels + (long)y * image->Stride), row[0].Length);
            }
            double toInch = decompressor.Density_unit == DensityUnit.DotsCm ? 2.54 : decompressor.Density_unit == DensityUnit.DotsInch ? 1 : 0;
            image->XResolution = (float)(decompressor.X_density * toInch);
            image->YResolution = (float)(decompressor.Y_density * toInch);
            decompressor.jpeg_finish_decompress();
            return image;
        }

        /// <summary>Writes JFIF with the quality (0-100); bilevel is written as grey.</summary>
        public static CECCharBuffer* Write(CIImageData* image, int quality)
        {
            if (image == null || image->Width == 0 || image->Height == 0)
                NativeMethods.RaiseError("Cannot write an empty image");
            MemoryStream stream = new MemoryStream();
            jpeg_compress_struct compressor = new jpeg_compress_struct();
            compressor.jpeg_stdio_dest(stream);
            compressor.Image_width = image->Width;
            compressor.Image_height = image->Height;
            compressor.Input_components = image->Channels;
            compressor.In_color_space = image->Channels == 1 ? J_COLOR_SPACE.JCS_GRAYSCALE : J_COLOR_SPACE.JCS_RGB;
            compressor.jpeg_set_defaults();
            compressor.jpeg_set_quality(quality, true);
            compressor.Write_JFIF_header = true;
            if (image->XResolution > 0 || image->YResolution > 0)
            {
                compressor.Density_unit = DensityUnit.DotsInch;
                compressor.X_density = (short)Math.Round(image->XResolution);
                compressor.Y_density = (short)Math.Round(image->YResolution);
            }
            compressor.jpeg_start_compress(true);
            byte[][] row = jpeg_common_struct.AllocJpegSamples(image->Width * image->Channels, 1);
            for (int y = 0; y < image->Height; y++)
            {
                for (int x = 0; x < image->Width; x++)
                    for (int c = 0; c < image->Channels; c++)
                        row[0][x * image->Channels + c] = image->Get(x, y, c);
                compressor.jpeg_write_scanlines(row, 1);
            }
            compressor.jpeg_finish_compress();
            return CECCharBuffer.FromArray(stream.ToArray());
        }
    }
}
