namespace BRAROZO.X4D.Imaging
{
	internal partial class BitmapHeaderWrapper
	{
		/// <summary>Bilevel: palette entry 0 white, 1 black, as a set bit is black.</summary>
		unsafe void CreateBinary( int width, int height, double dpiX, double dpiY )
		{
			CreateHeader(width, height, dpiX, dpiY, 1, PixelArrayFormat.B_ALIGN_2_LE_L2R, 2);
			uint* palette = (uint*)(m_BMI + 1);
			palette[0] = 0x00FFFFFF;
			palette[1] = 0;
		}

		/// <summary>Greyscale: a palette of the 256 greys, 0 black.</summary>
		unsafe void CreateGreyscale( int width, int height, double dpiX, double dpiY )
		{
			CreateHeader(width, height, dpiX, dpiY, 8, PixelArrayFormat.G_ALIGN_4_LE_L2R, 256);
			uint* palette = (uint*)(m_BMI + 1);
			for (uint i = 0; i < 256; i++)
				palette[i] = i | (i << 8) | (i << 16);
		}

		/// <summary>
		/// Header of the bytes that GetMSBitmapBuffer gives in that format: rows top-down (a
		/// negative height), resolution in pixels a metre, followed by room for the palette.
		/// </summary>
		unsafe void CreateHeader( int width, int height, double dpiX, double dpiY, int bitCount, PixelArrayFormat format, int colours )
		{
			m_BMI = (BITMAPV4HEADER*)Core.Memory.Alloc(sizeof(BITMAPV4HEADER) + colours * 4);
			m_BMI->bV4Size = (uint)sizeof(BITMAPV4HEADER);
			m_BMI->bV4Width = width;
			m_BMI->bV4Height = -height;
			m_BMI->bV4Planes = 1;
			m_BMI->bV4BitCount = (ushort)bitCount;
			m_BMI->bV4SizeImage = (uint)(PixelBufferIO.RowBytes(format, width) * height);
			m_BMI->bV4XPelsPerMeter = (int)System.Math.Round(dpiX / 0.0254);
			m_BMI->bV4YPelsPerMeter = (int)System.Math.Round(dpiY / 0.0254);
			m_BMI->bV4ClrUsed = (uint)colours;
		}
	}
}
