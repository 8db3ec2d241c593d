namespace BRAROZO.X4D.Imaging
{
    /// <summary>
    /// Specifies all parameters that are necessary to Jpeg convertions or operations. Quality: 0 to
    /// 100, 0 means bad quality - high compression. 100 mean high quality
    /// </summary>
    public class JpegParams
    {
        #region private member

        /// <summary>
        /// Holds whatever is assigned; the 0 to 100 range is documented but never enforced here.
        /// </summary>
        private int m_Quality;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the JPEGParams class
        /// </summary>
        public JpegParams()
        {
            m_Quality = DefaultQuality;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Resets all parameters to default values
        /// </summary>
        public void Reset()
        {
            // Only quality exists, so resetting it restores every parameter.
            m_Quality = DefaultQuality;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets quality: 0 to 100, 0 means bad quality - high compression. 100 mean high
        /// quality
        /// </summary>
        /// <value>Quality value: 0 to 100</value>
        public int Quality
        {
            get
            {
                return m_Quality;
            }
            set
            {
                // Values outside 0 to 100 are stored unchanged.
                m_Quality = value;
            }
        }

        /// <summary>
        /// Returns default quality value: 75
        /// </summary>
        public static int DefaultQuality
        {
            get
            {
                return 75;
            }
        }

        #endregion
    }
}
