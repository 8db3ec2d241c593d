using System;
using System.IO;

namespace BRAROZO.X4D.Imaging
{
	public partial class ImageFormatDetector
	{
		~ImageFormatDetector()
		{
			Dispose(false);
		}

		/// <summary>
		/// Whether the file holds TIFF data
		/// </summary>
		public unsafe bool IsTiff
		{
			get
			{
				if ( !m_IsTiff.HasValue )
					m_IsTiff = ObtainTiff()->Tiff != null;
				return m_IsTiff.Value;
			}
		}

		/// <summary>
		/// JpegGrey or JpegAny for a JPEG file, else Any
		/// </summary>
		public FileFormat JpegFormat
		{
			get
			{
				if ( !m_JpegFormat.HasValue )
				{
					using ( CharBuffer buffer = new CharBuffer(File.ReadAllBytes(m_FilePath)) )
					{
						ImageType type = JpegIO.JpegType(buffer);
						m_JpegFormat = type == ImageType.ImageGrey ? FileFormat.JpegGrey
									: type == ImageType.ImageColor ? FileFormat.JpegAny : FileFormat.Any;
					}
				}
				return m_JpegFormat.Value;
			}
		}

		/// <summary>
		/// The file opened as TIFF, kept until Reset, Dispose or DetachTiffHandle; the handle holds
		/// no file when the file is not a TIFF.
		/// </summary>
		internal unsafe CITiffHandle* ObtainTiff()
		{
			if ( m_Tiff == null )
				m_Tiff = CITiffIO.Open(m_FilePath);
			return m_Tiff;
		}
	}
}
