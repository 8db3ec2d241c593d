/*
 * Owns a native character buffer through a NativeCharBuffer holder and exposes its size, base
 * address and a managed copy of its bytes. Alloc creates and initialises the native object and
 * hands the result to the holder, while Reset and Dispose pass null to it instead. Size, Buffer
 * and CopyArray all read through the holder and give 0 or IntPtr.Zero when it has no native
 * buffer.
 */
using System;
using System.IO;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Managed wrapper around native CECCharBuffer
    /// </summary>
    public partial class CharBuffer: IDisposable
    {
        readonly NativeCharBuffer m_CharBuffer;

        /// <summary>
        /// Allocates a native buffer of the given size
        /// </summary>

		public unsafe void Alloc( int size )
		{
            CECCharBuffer* pNative = CECCharBuffer.Create();
            CECCharBuffer* bufToTakeCover;
            bool constructed = false;

            // The constructed flag is set only after Init returns, so if Init throws, the finally
            // block deletes the freshly created object instead of leaving it with no owner.
            try
            {
                if (pNative != null)
                    bufToTakeCover = pNative->Init( size );
                else
                    bufToTakeCover = null;

                constructed = true;
            }
            finally
            {
                if (!constructed)
                    CECCharBuffer.Delete(pNative);
            }

            // The holder receives the pointer that Init returned, not pNative itself; when Create
            // returned null, null is passed on.
            m_CharBuffer.Reset(bufToTakeCover);
		}


		// post-condition: all contained data destroyed and the pointer to the native counterpart set to null
		public void Reset()
		{
			unsafe { m_CharBuffer.Reset(null); }
		}
		
		// post-condition: copy of buffer contents
		public byte[] CopyArray()
		{
			// The array length comes from Size, so with no native buffer it is zero-length and
			// Marshal.Copy is skipped; with a Size of 16, the 16 bytes at Buffer are copied.
			byte[]	arrayData = new byte[Size];
			
			// trivial result when empty
			if (Size > 0)
			{
				// perform data transfer into local array
				System.Runtime.InteropServices.Marshal.Copy(Buffer, arrayData, 0, Size);
			}

			return arrayData;
		}

		public bool IsEmpty { get { unsafe { return (Size <= 0); } } }
		public int Size { get { unsafe { if (HasNative) return m_CharBuffer.GetNative()->Size; else return 0; } } }

		public IntPtr Buffer
		{
			get
			{
                unsafe
                {
                    if (HasNative)
                    {
                        CECCharBuffer* native_ptr = m_CharBuffer.GetNative();
                        return new System.IntPtr(native_ptr->Buffer);
                    }
                    else
                        return IntPtr.Zero;
                }
            }
		}

        public static bool IsNullOrEmpty( CharBuffer obj )
		{
			unsafe
			{
				// The checks run in order, so obj.Size is read only after obj is known to be
				// non-null and to hold a native pointer.
				return obj == null || obj.m_CharBuffer.GetNative() == null || obj.Size <= 0;
			}
		}

		unsafe CECCharBuffer* GetNative()
		{ 
			return m_CharBuffer.GetNative(); 
		}

		internal unsafe CECCharBuffer* op_Implicit()
		{
			return m_CharBuffer.GetNative();
		}

		unsafe CECCharBuffer* ObtainNative()
		{
			return m_CharBuffer.ObtainNative();
		}

		NativeCharBuffer Wrapper { get { return m_CharBuffer; } }

		/// <summary>  
		/// Dispose data contents
		/// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
		{
			// An explicit Dispose also disposes the holder, inside a finally so that a failing
			// Reset still releases it; the other path only clears the native pointer.
			if ( disposing )
			{
				try
				{
					unsafe { m_CharBuffer.Reset(null); }
				}
				finally
				{
                    m_CharBuffer.Dispose();
				}
			}
			else
			{
				unsafe { m_CharBuffer.Reset(null); }
			}
		}

        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

    }
}
