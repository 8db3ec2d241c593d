namespace BRAROZO.X4D.Imaging
{
	/// <summary>
	/// Wrapper around DIB-aware header, that belongs to Win32 API functional stuff to create in-memory bitmap
	/// </summary>
	internal partial class BitmapHeaderWrapper : System.IDisposable
	{
		public enum Mode
		{
			Binary = 0,
			Greyscale = 1,
			Color
		}

		unsafe BITMAPV4HEADER*				m_BMI;

		public unsafe BitmapHeaderWrapper( Mode mode, int width, int height, double dpiX, double dpiY )
		{
			m_BMI = null;

			// Each mode builds its header; only Binary and Greyscale carry a palette.
			if (mode == Mode.Binary)
				CreateBinary(width, height, dpiX, dpiY);
			else
				if (mode == Mode.Greyscale)
					CreateGreyscale(width, height, dpiX, dpiY);
				else
					CreateColor(width, height, dpiX, dpiY);
		}

		/// <summary>Destructor</summary>
		~BitmapHeaderWrapper()
		{
			Reset();
		}

		public unsafe BITMAPV4HEADER* GetNative()
		{
			return m_BMI;
		}

		void Reset()
		{
			// The pointer is cleared after freeing, so later calls from Dispose or the finalizer
			// pass null instead of the freed address.
			unsafe { Core.Memory.Free(m_BMI); m_BMI = null; }
		}
		// Implementation
		void CreateColor( int width, int height, double dpiX, double dpiY )
		{
			CreateHeader(width, height, dpiX, dpiY, 24, PixelArrayFormat.Color_RGB, 0);
		}


        /// <summary>Implement the dispose pattern</summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
		{
			// Both branches are the same because only native memory is held.
			if ( disposing )
				Reset();
			else
				Reset();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}


}
