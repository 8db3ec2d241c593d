/*
 * Holds TIFF saving parameters and detects the format of an image file on demand. TiffParams keeps
 * a compression choice together with a JPEG quality and a ZLib level, and picks the one that
 * applies to the current compression. ImageFormatDetector fills its nullable fields lazily: the
 * first read of FileFormat asks IsTiff, maps the TIFF type through a handle from ObtainTiff, or
 * else falls back to JpegFormat, and BitsPerPixel is derived from that result. Any handle held in
 * m_Tiff is destroyed on Dispose unless DetachTiffHandle has handed it to the caller.
 */
using System;
namespace BRAROZO.X4D.Imaging
{

/// <summary>
	/// Describes key parameters for saving Imagery to TIFF
	/// </summary>
    public class TiffParams
    {
        CompressionFormat m_Compression;
        Int32 m_JpegQuality;
        Int32 m_ZLibLevel;

		public TiffParams()
		{
			Reset();
		}

        public void Reset()
        {
            m_Compression = DefaultCompression;
            m_JpegQuality = DefaultJpegQuality;
            m_ZLibLevel = DefaultZLibCompressionLevel;
        }


		/// <summary>
		/// The JPEG quality is returned only for ComprJPEG and the ZLib level for every other
		/// format, so with the defaults (ComprDefault) the result is -1.
		/// </summary>
		public int GetQualityForCurrentFormat()
        {
            return m_Compression == CompressionFormat.ComprJPEG
                        ? m_JpegQuality
                        : m_ZLibLevel;
        }

		public CompressionFormat Compression { get { return m_Compression; } set { m_Compression = value; } }
		public int				JpegQuality { get { return m_JpegQuality; } set { m_JpegQuality = value; } }
		public int				ZLibCompressionLevel { get { return m_ZLibLevel; } set { m_ZLibLevel = value; } }

		public static CompressionFormat DefaultCompression { get { return CompressionFormat.ComprDefault; } }
		public static int				DefaultJpegQuality { get { return 75; } }
        public static int				DefaultZLibCompressionLevel { get { return -1; } }
    }


	/// <summary>
	/// Detects image type at the specified file
	/// </summary>
	public partial class ImageFormatDetector : IDisposable
	{
		/// <summary>
		/// Each nullable field stays null until first computed, which lets the lazy properties tell
		/// "not yet detected" from a real result.
		/// </summary>
		protected Nullable<bool> m_IsTiff;
		protected Nullable<FileFormat> m_JpegFormat;
		protected Nullable<FileFormat> m_FileFormat;
		protected Nullable<int> m_BitsPerPixel;
		protected string				m_FilePath;
		protected unsafe CITiffHandle* m_Tiff;

		public unsafe ImageFormatDetector( string filePath )
		{
			m_FilePath = filePath;
			m_Tiff = null;
		}


        /// <summary>Implement the dispose pattern</summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
		{
			if ( disposing )
			{
				Reset();
			}
			else
			{
				DestroyBuffer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		void Reset()
		{
			DestroyBuffer();
		}


		/// <summary>
		/// File path access
		/// </summary>
		public string FilePath { get { return m_FilePath; } }

		/// <summary>
		/// Access to major information: sufficiently detected bit number per pixel
		/// </summary>
		public int BitsPerPixel
		{
			get
			{
				// This is computed once from FileFormat and then cached. Formats not listed here,
				// such as Any, give 0.
				if ( !m_BitsPerPixel.HasValue )
					m_BitsPerPixel = FileFormat == FileFormat.TiffBinary ? 1
									: FileFormat == FileFormat.TiffGrey ? 8
									: FileFormat == FileFormat.TiffAny ? 24
									: FileFormat == FileFormat.JpegGrey ? 8
									: FileFormat == FileFormat.JpegAny ? 24
									: 0;
				return m_BitsPerPixel.Value;
			}

		}


		/// <summary>
		/// Whether the file holds JPEG data
		/// </summary>
		public bool IsJpeg
		{ 
			get
			{
				return JpegFormat != FileFormat.Any;
			}
		}

		/// <summary>
		/// Detected file format
		/// </summary>
		public unsafe FileFormat FileFormat
		{
			get
			{
				if( !m_FileFormat.HasValue )
				{
					FileFormat fileFormat;

					// Storing a value before any further work means that a nested read of
					// FileFormat, such as the BitsPerPixel call below, returns the cached value
					// instead of recursing.
					m_FileFormat = FileFormat.Any;

					if ( IsTiff )
					{
						m_FileFormat = FileFormat.TiffAny;

                        CITiffHandle* tiff = ObtainTiff();
						
                        unsafe
                        {
                            CITiffIO.ETiffType tiffType = CITiffIO.GetTiffType(tiff);

                            // TIFF_COLOR and any unlisted type both map to TiffAny.
                            fileFormat = tiffType == CITiffIO.ETiffType.TIFF_BINARY ? FileFormat.TiffBinary :
                                                    tiffType == CITiffIO.ETiffType.TIFF_GREY ? FileFormat.TiffGrey :
                                                    tiffType == CITiffIO.ETiffType.TIFF_COLOR ? FileFormat.TiffAny : FileFormat.TiffAny;
                        }

						m_FileFormat = fileFormat;

						// m_FileFormat already holds TiffAny here, so BitsPerPixel reads the cache
						// instead of re-entering detection: it gives 8 only if m_BitsPerPixel was
						// already cached as 8, and otherwise it computes and caches 24.
						if ( m_FileFormat.Value == FileFormat.TiffAny && BitsPerPixel == 8 )
							m_FileFormat = FileFormat.TiffGrey;

						m_JpegFormat = FileFormat.Any;
						// Binary and grey TIFFs get their depth cached directly, while other TIFFs
						// keep whatever the check above cached.
						switch ( m_FileFormat.Value )
						{
						case FileFormat.TiffBinary:
							m_BitsPerPixel = 1;
							break;
						case FileFormat.TiffGrey:
							m_BitsPerPixel = 8;
							break;
						default:
							break;
						}
					}
					else
						m_FileFormat = JpegFormat;
				}
				return m_FileFormat.Value;
			}
		}

		// Detach
        public unsafe CITiffHandle* DetachTiffHandle()
		{
            // Ownership passes to the caller, and clearing m_Tiff stops DestroyBuffer from freeing
            // this handle later.
            CITiffHandle* tiff = m_Tiff;
			m_Tiff = null;
			return tiff;
		}

		// Helpers
        unsafe void DestroyBuffer()
		{
            // The handle is destroyed through CITiffIO before being deleted, and clearing m_Tiff
            // afterwards makes repeated calls do nothing.
            CITiffHandle* tiff = m_Tiff;
			if ( tiff != null )
			{
                CITiffIO.Destroy(tiff);
                CITiffHandle.Delete(tiff);
            }

            m_Tiff = null;
		}

    }

}
