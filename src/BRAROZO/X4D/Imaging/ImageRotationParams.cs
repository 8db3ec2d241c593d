using System.Runtime.InteropServices;

namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// InterpolationQuality: Interpolation quality: LQ (Low Quality: fast), MQ (middle Quality), HQ
    /// (High Quality, slow)
    /// </summary>
    public class ImageRotationParams
    {
        #region member
        /// <summary>
        /// Rotation in Box : When image size is greater than memory (InMemory=False)
        /// </summary>
        private bool m_RotateInBox;
        /// <summary>
        /// CropToInk: binary images: should be input image cropped to ink
        /// </summary>
        private bool m_CropToInk;
        /// <summary>
        /// Rotate in a way to avoid sideways output images if fitting indicates it
        /// </summary>
        private bool m_AutoLandscapeMode;
        /// <summary>
        /// Sigma for angle detection
        /// </summary>
        private double m_SigmaAngleDegree;
        /// <summary>
        /// Interpolation Quality
        /// </summary>
        private InterpolationMode m_InterpolationQuality;
        #endregion

        #region constructor
        /// <summary>
        /// Defaults: no box rotation and no ink cropping, auto landscape on, sigma of 0.02 degrees
        /// and high-quality interpolation.
        /// </summary>
        public ImageRotationParams()
        {
            m_RotateInBox = false;
            m_CropToInk = false;
            m_AutoLandscapeMode = true;
            m_SigmaAngleDegree = 0.02;
            m_InterpolationQuality = InterpolationMode.HighQuality;
        }
        #endregion

        #region properties
        /// <summary>
        /// Rotation in Box : When image size is greater than memory (InMemory=False)
        /// </summary>
        public bool RotateInBox
        {
            // MarshalAs U1 marshals the bool as a single byte for native callers, instead of the
            // four-byte default.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_RotateInBox; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { 
                m_RotateInBox = value; 
            }                
        }

        /// <summary>
        /// CropToInk: binary images: should be input image cropped to ink
        /// </summary>
        public bool CropToInk
        {
            // Single-byte marshalling as for RotateInBox; keep it when the native side reads these
            // flags.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_CropToInk; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { 
                m_CropToInk = value; 
            }
        }

        /// <summary>
        /// Rotate in a way to avoid sideways output images if fitting indicates it
        /// </summary>
        public bool AutoLandscapeMode
        {
            // Same one-byte bool marshalling as the other flags.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_AutoLandscapeMode; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { 
                m_AutoLandscapeMode = value; 
            }
        }

        /// <summary>
        /// Sigma for angle detection
        /// </summary>
        public double SigmaAngleDegree
        {
            get { return m_SigmaAngleDegree; }
            set { 
                // Stored without range checks; negative or zero values go through unchanged.
                m_SigmaAngleDegree = value; 
            }
        }

        /// <summary>
        /// Interpolation Quality
        /// </summary>
        public InterpolationMode InterpolationQuality
        {
            get { return m_InterpolationQuality; }
            set {
                m_InterpolationQuality = value; 
            }
        }

        #endregion
    }
}
