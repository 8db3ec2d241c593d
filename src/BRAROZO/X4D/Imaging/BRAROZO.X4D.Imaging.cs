/*
 * Presents native images through the ImageBase API in three pixel depths: bin (1 bit per pixel),
 * grey (8) and color (24). ImageBin, ImageGrey and ImageColor each wrap one native holder. Image
 * wraps all three holders at once and uses the m_ImageType tag to decide which holder every getter
 * reads. Assign and Reset change the native image and the tag together, and they also drop the
 * cached bitmap header in m_BMI, which is built from the image's size and resolution.
 * Dispose(true) resets the image, then disposes the base, then the holders, in nested finally
 * blocks. NativeCharBuffer keeps a single raw native buffer pointer.
 */
namespace BRAROZO.X4D.Imaging {
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    
    
    public partial class Image : ImageBase, IDisposable {
        
        /// <summary>
        /// This tag chooses the one live holder. Width, Height, Stride, BackBuffer, HImage and
        /// BitsPerPixel all branch on it and never look at the other two holders. It is ImageNone
        /// after Reset and is set to a concrete type only by the Assign overloads.
        /// </summary>
        private ImageType m_ImageType;
        
        /// <summary>
        /// Assign(CIImage*) puts its pointer in this holder and clears the other two. Reset clears
        /// all three. Together they keep at most one holder non-null.
        /// </summary>
        private readonly BinNativeHolder m_ImageBin;
        
        private readonly GreyNativeHolder m_ImageGrey;
        
        private readonly ColorNativeHolder m_ImageColor;
        
        /// <summary>
        /// The bitmap header is built by ObtainMSBitmapV4Info from the width, height and resolution
        /// at that moment. It must be dropped through ResetBitmapV4Info whenever the native image
        /// changes, or it will describe the old image.
        /// </summary>
        private BitmapHeaderWrapper m_BMI;
        
        /// <summary>
        /// This runs only on the Dispose(true) path. It releases the native image through Reset
        /// before the base and the three holders are disposed.
        /// </summary>
        private void ReleaseOnDispose() {
            this.Reset();
        }
        
        /// <summary>
        /// An image counts as non-empty only when both dimensions are positive. For example, a
        /// 640x0 image is empty, and an ImageNone image is empty because its Width and Height are
        /// 0.
        /// </summary>
        public override bool IsEmpty {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return !((0 < this.Width) 
                                && (0 < this.Height));
            }
        }
        
        public override ImageType ImageType {
            get {
                return this.m_ImageType;
            }
        }
        
        /// <summary>
        /// This value comes from the type tag alone. A typed Image whose holder pointer is null
        /// still reports 1, 8 or 24 bits here, even though Width and Height give 0.
        /// </summary>
        public override int BitsPerPixel {
            get {
                // Returns 0 when the type is ImageNone, matching the 0 width, height and stride
                // reported for that state.
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageBin)) {
                    return 1;
                }
                else {
                    if ((type == ImageType.ImageGrey)) {
                        return 8;
                    }
                    else {
                        if ((type == ImageType.ImageColor)) {
                            return 24;
                        }
                        else {
                            return 0;
                        }
                    }
                }
            }
        }
        
        public override unsafe int Width {
            get {
                // The tag is read once, so exactly one branch runs. A null pointer in the chosen
                // holder gives 0 rather than a call into NativeImage with null.
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageBin)) {
                    CIImage* pImage = this.m_ImageBin.GetNative();
                    int result;
                    if ((pImage == null)) {
                        result = 0;
                    }
                    else {
                        result = NativeImage.GetWidth(pImage);
                    }
                    return result;
                }
                else {
                    if ((type == ImageType.ImageGrey)) {
                        CIImageGrey* pImage = this.m_ImageGrey.GetNative();
                        int result;
                        if ((pImage == null)) {
                            result = 0;
                        }
                        else {
                            result = NativeImage.GetWidth(pImage);
                        }
                        return result;
                    }
                    else {
                        if ((type == ImageType.ImageColor)) {
                            CIImageColour* pImage = this.m_ImageColor.GetNative();
                            int result;
                            if ((pImage == null)) {
                                result = 0;
                            }
                            else {
                                result = NativeImage.GetWidth(pImage);
                            }
                            return result;
                        }
                        else {
                            return 0;
                        }
                    }
                }
            }
        }
        
        public override unsafe int Height {
            get {
                // This mirrors Width. An ImageNone tag or a null holder pointer gives a height of
                // 0, which is what makes IsEmpty true in those states.
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageBin)) {
                    CIImage* pImage = this.m_ImageBin.GetNative();
                    int result;
                    if ((pImage == null)) {
                        result = 0;
                    }
                    else {
                        result = NativeImage.GetHeight(pImage);
                    }
                    return result;
                }
                else {
                    if ((type == ImageType.ImageGrey)) {
                        CIImageGrey* pImage = this.m_ImageGrey.GetNative();
                        int result;
                        if ((pImage == null)) {
                            result = 0;
                        }
                        else {
                            result = NativeImage.GetHeight(pImage);
                        }
                        return result;
                    }
                    else {
                        if ((type == ImageType.ImageColor)) {
                            CIImageColour* pImage = this.m_ImageColor.GetNative();
                            int result;
                            if ((pImage == null)) {
                                result = 0;
                            }
                            else {
                                result = NativeImage.GetHeight(pImage);
                            }
                            return result;
                        }
                        else {
                            return 0;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The getter returns the pointer of whichever holder the tag names, and IntPtr.Zero when
        /// the tag is ImageNone.
        /// </summary>
        public override unsafe IntPtr HImage {
            get {
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageBin)) {
                    return new IntPtr(this.m_ImageBin.GetNative());
                }
                else {
                    if ((type == ImageType.ImageGrey)) {
                        return new IntPtr(this.m_ImageGrey.GetNative());
                    }
                    else {
                        if ((type == ImageType.ImageColor)) {
                            return new IntPtr(this.m_ImageColor.GetNative());
                        }
                        else {
                            return IntPtr.Zero;
                        }
                    }
                }
            }
            set {
                // The setter passes the current tag along. On a freshly created or reset Image it
                // therefore passes ImageNone to SetNativeImage.
                this.SetNativeImage(value, this.ImageType);
            }
        }
        
        /// <summary>
        /// The bin and ImageNone states share the last branch. An empty Image therefore reports
        /// B_ALIGN_2_LE_L2R rather than a separate value.
        /// </summary>
        public override PixelArrayFormat DefaultPixelArrayFormat {
            get {
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageGrey)) {
                    return PixelArrayFormat.G_ALIGN_4_LE_L2R;
                }
                else {
                    if ((type == ImageType.ImageColor)) {
                        return PixelArrayFormat.Color_RGB;
                    }
                    else {
                        return PixelArrayFormat.B_ALIGN_2_LE_L2R;
                    }
                }
            }
        }
        
        /// <summary>
        /// Like Width and Height, a typed Image whose holder is empty gives 0.
        /// </summary>
        public override unsafe int Stride {
            get {
                ImageType type = this.ImageType;
                // Both the tag and a non-null pointer must match before NativeImage.GetStride is
                // called. If either one fails, the code falls through to the next type and finally
                // to 0.
                if (((type == ImageType.ImageBin) && (this.m_ImageBin.GetNative() != null))) {
                    return NativeImage.GetStride(this.m_ImageBin.GetNative());
                }
                else {
                    if (((type == ImageType.ImageGrey) && (this.m_ImageGrey.GetNative() != null))) {
                        return NativeImage.GetStride(this.m_ImageGrey.GetNative());
                    }
                    else {
                        if (((type == ImageType.ImageColor) && (this.m_ImageColor.GetNative() != null))) {
                            return NativeImage.GetStride(this.m_ImageColor.GetNative());
                        }
                        else {
                            return 0;
                        }
                    }
                }
            }
        }
        
        public override unsafe IntPtr BackBuffer {
            get {
                ImageType type = this.ImageType;
                // This follows the same guard as Stride. A missing native image gives IntPtr.Zero
                // instead of passing null to NativeImage.GetPixels.
                if (((type == ImageType.ImageBin) && (this.m_ImageBin.GetNative() != null))) {
                    return new IntPtr(NativeImage.GetPixels(this.m_ImageBin.GetNative()));
                }
                else {
                    if (((type == ImageType.ImageGrey) && (this.m_ImageGrey.GetNative() != null))) {
                        return new IntPtr(NativeImage.GetPixels(this.m_ImageGrey.GetNative()));
                    }
                    else {
                        if (((type == ImageType.ImageColor) && (this.m_ImageColor.GetNative() != null))) {
                            return new IntPtr(NativeImage.GetPixels(this.m_ImageColor.GetNative()));
                        }
                        else {
                            return IntPtr.Zero;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The size's X becomes the width and its Y becomes the height.
        /// </summary>
        public void Create(BRAROZO.X4D.Base.Int2D size, ImageType imageType) {
            this.Create(size.X, size.Y, imageType);
        }
        
        /// <summary>
        /// Keeps the current type. On an empty Image this passes ImageNone on.
        /// </summary>
        public override void Create(int width, int height) {
            this.Create(width, height, this.m_ImageType);
        }
        
        /// <summary>
        /// This gives a typed ImageBin built from the pointer that ObtainNative returns, but only
        /// when the tag is ImageBin. Every other tag, ImageNone included, gives null, so callers
        /// must check for null.
        /// </summary>
        public unsafe ImageBin CreateSharedImageBin() {
            if ((this.ImageType == ImageType.ImageBin)) {
                return new ImageBin(this.m_ImageBin.ObtainNative());
            }
            else {
                return null;
            }
        }
        
        /// <summary>
        /// This gives null unless the tag is ImageGrey. Otherwise it builds the ImageGrey from the
        /// grey holder's ObtainNative pointer.
        /// </summary>
        public unsafe ImageGrey CreateSharedImageGrey() {
            if ((this.ImageType == ImageType.ImageGrey)) {
                return new ImageGrey(this.m_ImageGrey.ObtainNative());
            }
            else {
                return null;
            }
        }
        
        /// <summary>
        /// This gives null unless the tag is ImageColor. Otherwise it builds the ImageColor from
        /// the color holder's ObtainNative pointer.
        /// </summary>
        public unsafe ImageColor CreateSharedImageColor() {
            if ((this.ImageType == ImageType.ImageColor)) {
                return new ImageColor(this.m_ImageColor.ObtainNative());
            }
            else {
                return null;
            }
        }
        
        /// <summary>
        /// A null argument gives null rather than an exception. Otherwise a new, empty Image is
        /// created and the typed image is handed to Attach.
        /// </summary>
        public static Image CreateShared(ImageColor image) {
            if ((image == null)) {
                return null;
            }
            Image ret = new Image();
            ret.Attach(image);
            return ret;
        }
        
        /// <summary>
        /// The grey overload behaves the same way: null in gives null out, and otherwise a new
        /// Image gets the image through Attach.
        /// </summary>
        public static Image CreateShared(ImageGrey image) {
            if ((image == null)) {
                return null;
            }
            Image ret = new Image();
            ret.Attach(image);
            return ret;
        }
        
        /// <summary>
        /// The bin overload behaves the same way as the color and grey ones.
        /// </summary>
        public static Image CreateShared(ImageBin image) {
            if ((image == null)) {
                return null;
            }
            Image ret = new Image();
            ret.Attach(image);
            return ret;
        }
        
        /// <summary>
        /// The cached bitmap header is dropped first because it was built from this image's size
        /// and resolution. The type is set to ImageNone before the holders are cleared so that it
        /// never names a holder that is about to be nulled.
        /// </summary>
        public override unsafe void Reset() {
            this.ResetBitmapV4Info();
            this.m_ImageType = ImageType.ImageNone;
            this.m_ImageBin.Reset(null);
            this.m_ImageGrey.Reset(null);
            this.m_ImageColor.Reset(null);
        }
        
        public override void SetPixelArray(PixelArrayFormat format, byte[] pixelArray, int width, int height, double resolutionX, double resolutionY) {
            // The buffer is declared outside the try block so that the finally block can see it.
            // If the CharBuffer constructor throws, buffer stays null and nothing is disposed.
            BRAROZO.X4D.Imaging.CharBuffer buffer = null;
            try {
                buffer = new BRAROZO.X4D.Imaging.CharBuffer(pixelArray);
                // The managed array reaches SetPixelBuffer only through the CharBuffer wrapper.
                // That buffer is disposed after the call whether or not SetPixelBuffer throws.
                this.SetPixelBuffer(format, buffer, width, height, resolutionX, resolutionY);
            }
            finally {
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
        }
        
        public override void ReadFromFile(string filePath) {
            // This overload passes FileFormat.Any instead of a specific format.
            this.ReadFromFile(filePath, FileFormat.Any);
        }
        
        public override void WriteToTiffFile(string filePath) {
            // This overload passes null TiffParams to the two-argument WriteToTiffFile.
            this.WriteToTiffFile(filePath, null);
        }
        
        public override ImageBase Copy() {
            // The copy constructor produces the result, and it is returned typed as ImageBase.
            return new Image(this);
        }
        
        public override byte[] WriteToTiffArray(TiffParams tiffPar) {
            // WriteToTiffBuffer produces a native buffer. Its bytes are copied into a managed
            // array, and the buffer is disposed in the finally block, so it is released even if
            // CopyArray throws.
            BRAROZO.X4D.Imaging.CharBuffer buffer = this.WriteToTiffBuffer(tiffPar);
            byte[] ret;
            try {
                ret = buffer.CopyArray();
            }
            finally {
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Starts from the bin format, so an ImageNone type falls through and asks for
        /// B_ALIGN_2_LE_L2R.
        /// </summary>
        public override BRAROZO.X4D.Imaging.CharBuffer GetMSBitmapBuffer() {
            PixelArrayFormat format = PixelArrayFormat.B_ALIGN_2_LE_L2R;
            ImageType type = this.ImageType;
            if ((type == ImageType.ImageBin)) {
                format = PixelArrayFormat.B_ALIGN_2_LE_L2R;
            }
            else {
                if ((type == ImageType.ImageGrey)) {
                    format = PixelArrayFormat.G_ALIGN_4_LE_L2R;
                }
                else {
                    if ((type == ImageType.ImageColor)) {
                        format = PixelArrayFormat.Color_RGB;
                    }
                }
            }
            // The format chosen above is the same one DefaultPixelArrayFormat gives for each tag:
            // G_ALIGN_4_LE_L2R for grey, Color_RGB for color and B_ALIGN_2_LE_L2R otherwise.
            return this.GetPixelBuffer(format);
        }
        
        public FileFormat DetectFileFormat(string filePath) {
            // The detector is built from the path and disposed in the finally block. FileFormat is
            // read inside the try block, so the value is captured before disposal, and the
            // detector is released even if reading it throws.
            ImageFormatDetector detector = new ImageFormatDetector(filePath);
            try {
                return detector.FileFormat;
            }
            finally {
                detector.Dispose();
            }
        }
        
        /// <summary>
        /// This is the finalizer path, reached from Dispose(false). It does the same Reset as the
        /// dispose path, but the holders themselves are not disposed here.
        /// </summary>
        private void ReleaseOnFinalize() {
            this.Reset();
        }
        
        internal unsafe void Assign(CIImageColour* image) {
            // AddRef runs only for a non-null pointer. Assigning null still sets the tag to
            // ImageColor, which leaves an image that reports 24 bits per pixel but has a width of
            // 0 and is empty.
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            // The header is dropped before the tag and holders change, because it was built from
            // the previous image's size and resolution.
            this.ResetBitmapV4Info();
            this.m_ImageType = ImageType.ImageColor;
            // The other two holders are cleared so that only the color holder matches the new tag.
            this.m_ImageBin.Reset(null);
            this.m_ImageGrey.Reset(null);
            this.m_ImageColor.Reset(image);
            // The coherence check runs only after the tag and all three holders hold their final
            // values.
            this.DebugCheckCoherence();
        }
        
        /// <summary>
        /// This is the grey counterpart of Assign. It takes a reference first, then drops the
        /// header, sets the tag to ImageGrey, and leaves only the grey holder set.
        /// </summary>
        internal unsafe void Assign(CIImageGrey* image) {
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            this.ResetBitmapV4Info();
            this.m_ImageType = ImageType.ImageGrey;
            this.m_ImageBin.Reset(null);
            this.m_ImageGrey.Reset(image);
            this.m_ImageColor.Reset(null);
            this.DebugCheckCoherence();
        }
        
        /// <summary>
        /// This is the bin counterpart of Assign. It takes a reference first, then drops the
        /// header, sets the tag to ImageBin, and leaves only the bin holder set.
        /// </summary>
        internal unsafe void Assign(CIImage* image) {
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            this.ResetBitmapV4Info();
            this.m_ImageType = ImageType.ImageBin;
            this.m_ImageBin.Reset(image);
            this.m_ImageGrey.Reset(null);
            this.m_ImageColor.Reset(null);
            this.DebugCheckCoherence();
        }
        
        /// <summary>
        /// This returns the bin holder's pointer without consulting m_ImageType. The caller decides
        /// which of these three accessors matches the tag.
        /// </summary>
        internal unsafe CIImage* GetNativeBin() {
            return this.m_ImageBin.GetNative();
        }
        
        internal unsafe CIImageGrey* GetNativeGrey() {
            return this.m_ImageGrey.GetNative();
        }
        
        internal unsafe CIImageColour* GetNativeColor() {
            return this.m_ImageColor.GetNative();
        }
        
        /// <summary>
        /// This uses ObtainNative rather than GetNative, the same call the CreateShared* methods
        /// use when they hand the native image to a typed wrapper.
        /// </summary>
        private unsafe CIImage* ObtainNativeBin() {
            return this.m_ImageBin.ObtainNative();
        }
        
        private unsafe CIImageGrey* ObtainNativeGrey() {
            return this.m_ImageGrey.ObtainNative();
        }
        
        private unsafe CIImageColour* ObtainNativeColor() {
            return this.m_ImageColor.ObtainNative();
        }
        
        private BinNativeHolder WrapperBin {
            get {
                return this.m_ImageBin;
            }
        }
        
        private GreyNativeHolder WrapperGrey {
            get {
                return this.m_ImageGrey;
            }
        }
        
        private ColorNativeHolder WrapperColor {
            get {
                return this.m_ImageColor;
            }
        }
        
        private void ThrowInvalidInternalFormat() {
            // The current tag's name goes to NativeMethods.RaiseError as the second argument, next
            // to the fixed message.
            NativeMethods.RaiseError("Invalid internal image format", this.ImageType.ToString());
        }
        
        /// <summary>
        /// The header is created lazily and cached in m_BMI until ResetBitmapV4Info runs. An
        /// ImageNone type returns null and caches nothing.
        /// </summary>
        private unsafe BITMAPV4HEADER* ObtainMSBitmapV4Info() {
            // The header is built only on the first call after it was dropped. Later calls reuse
            // m_BMI until ResetBitmapV4Info runs.
            if ((this.m_BMI == null)) {
                BitmapHeaderWrapper.Mode bitmapMode;
                ImageType type = this.ImageType;
                if ((type == ImageType.ImageBin)) {
                    bitmapMode = BitmapHeaderWrapper.Mode.Binary;
                }
                else {
                    if ((type == ImageType.ImageGrey)) {
                        bitmapMode = BitmapHeaderWrapper.Mode.Greyscale;
                    }
                    else {
                        if ((type == ImageType.ImageColor)) {
                            bitmapMode = BitmapHeaderWrapper.Mode.Color;
                        }
                        else {
                            // This return happens before m_BMI is assigned. As a result, an
                            // ImageNone image leaves the cache null, and the header is built on a
                            // later call once a type is set.
                            return null;
                        }
                    }
                }
                // The header captures Width, Height and both resolutions at this moment. Later
                // changes to the native image are reflected only after the cache has been dropped.
                this.m_BMI = new BitmapHeaderWrapper(bitmapMode, this.Width, this.Height, this.XResolution, this.YResolution);
            }
            return this.m_BMI.GetNative();
        }
        
        private void ResetBitmapV4Info() {
            // The wrapper is disposed and the field then set to null. That lets the next
            // ObtainMSBitmapV4Info rebuild the header, and a second call here finds null and does
            // nothing.
            if ((this.m_BMI != null)) {
                this.m_BMI.Dispose();
            }
            this.m_BMI = null;
        }
        
        /// <summary>
        /// In the disposing branch, each nested finally makes sure the later steps still run if an
        /// earlier one throws. The order is Reset, then base.Dispose(true), then the color, grey
        /// and bin holders.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.ReleaseOnDispose();
                }
                finally {
                    try {
                        base.Dispose(true);
                    }
                    finally {
                        try {
                            this.m_ImageColor.Dispose();
                        }
                        finally {
                            try {
                                this.m_ImageGrey.Dispose();
                            }
                            finally {
                                this.m_ImageBin.Dispose();
                            }
                        }
                    }
                }
            }
            else {
                // The finalizer branch only resets the native image and calls base.Dispose(false).
                // The holders are not disposed on this path.
                try {
                    this.ReleaseOnFinalize();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }
    }
    
    public partial class ImageBin : ImageBase, IDisposable {
        
        /// <summary>
        /// This is the only native holder in ImageBin. Reset and the Dispose path clear it, and the
        /// header cache is dropped alongside it.
        /// </summary>
        private readonly BinNativeHolder m_ImageBin;
        
        private BitmapHeaderWrapper m_BMI;
        
        private void ReleaseOnDispose() {
            this.Reset();
        }
        
        /// <summary>
        /// The header is dropped before the holder is cleared, in the same order as Image.Reset.
        /// </summary>
        public override unsafe void Reset() {
            this.ResetBitmapV4Info();
            this.m_ImageBin.Reset(null);
        }
        
        public override bool IsEmpty {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // This uses the same rule as Image: the image is empty unless both width and
                // height are positive, so a null holder pointer, which gives 0x0, is empty.
                return !((0 < this.Width) 
                                && (0 < this.Height));
            }
        }
        
        public override ImageType ImageType {
            get {
                return ImageType.ImageBin;
            }
        }
        
        public override int BitsPerPixel {
            get {
                return 1;
            }
        }
        
        /// <summary>
        /// A null holder pointer gives 0 instead of calling NativeImage.GetWidth.
        /// </summary>
        public override unsafe int Width {
            get {
                CIImage* pImage = this.m_ImageBin.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetWidth(pImage);
                }
                return result;
            }
        }
        
        public override unsafe int Height {
            get {
                CIImage* pImage = this.m_ImageBin.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetHeight(pImage);
                }
                return result;
            }
        }
        
        /// <summary>
        /// The holder object itself, not its raw pointer, is passed to NativeImage for both reading
        /// and writing the resolution.
        /// </summary>
        public override double XResolution {
            get {
                return NativeImage.GetXResolution(this.m_ImageBin);
            }
            set {
                NativeImage.SetXResolution(this.m_ImageBin, value);
            }
        }
        
        public override double YResolution {
            get {
                return NativeImage.GetYResolution(this.m_ImageBin);
            }
            set {
                NativeImage.SetYResolution(this.m_ImageBin, value);
            }
        }
        
        /// <summary>
        /// Both resolutions are narrowed to float before they are overwritten. A value such as 0.1
        /// is stored as the nearest float, not the exact double.
        /// </summary>
        public override unsafe void OverwriteImageResolution(double xResolution, double yResolution) {
            NativeImage.OverwriteResolution(this.m_ImageBin.ObtainNative(), ((float)(xResolution)), ((float)(yResolution)));
        }
        
        /// <summary>
        /// The getter returns the holder's current pointer, or IntPtr.Zero when it is empty.
        /// </summary>
        public override unsafe IntPtr HImage {
            get {
                return new IntPtr(this.m_ImageBin.GetNative());
            }
            set {
                // The IntPtr is cast to CIImage* without any type check. A caller must pass a
                // pointer to a bin native image.
                CIImage* pImage = ((CIImage*)(value.ToPointer()));
                this.Assign(pImage);
            }
        }
        
        /// <summary>
        /// This type reports B_ALIGN_4_LE_L2R here, while GetMSBitmapBuffer requests
        /// B_ALIGN_2_LE_L2R.
        /// </summary>
        public override PixelArrayFormat DefaultPixelArrayFormat {
            get {
                return PixelArrayFormat.B_ALIGN_4_LE_L2R;
            }
        }
        
        public override PixelArrayFormat PixelFormat {
            get {
                return this.DefaultPixelArrayFormat;
            }
        }
        
        public override unsafe int Stride {
            get {
                // The null check guards NativeImage.GetStride, so an empty ImageBin reports a
                // stride of 0.
                if ((this.m_ImageBin.GetNative() != null)) {
                    return NativeImage.GetStride(this.m_ImageBin.GetNative());
                }
                else {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// An empty ImageBin gives IntPtr.Zero here instead of a pointer from
        /// NativeImage.GetPixels.
        /// </summary>
        public override unsafe IntPtr BackBuffer {
            get {
                if ((this.m_ImageBin.GetNative() != null)) {
                    return new IntPtr(NativeImage.GetPixels(this.m_ImageBin.GetNative()));
                }
                else {
                    return IntPtr.Zero;
                }
            }
        }
        
        public override unsafe BRAROZO.X4D.Imaging.CharBuffer GetPixelBuffer(PixelArrayFormat format) {
            // The format is passed through without the Color_RGB check that
            // ImageColor.GetPixelBuffer makes. The holder pointer may be null when the image is
            // empty.
            return PixelBufferIO.ImageToBuffer(this.m_ImageBin.GetNative(), format);
        }
        
        public override void ReadFromFile(string filePath) {
            this.ReadFromFile(filePath, FileFormat.Any);
        }
        
        public override void WriteToTiffFile(string filePath) {
            this.WriteToTiffFile(filePath, null);
        }
        
        public override ImageBase Copy() {
            return new ImageBin(this);
        }
        
        public override byte[] WriteToTiffArray(TiffParams tiffPar) {
            // As in Image, the native TIFF buffer is copied into a managed array and then disposed
            // in the finally block.
            BRAROZO.X4D.Imaging.CharBuffer buffer = this.WriteToTiffBuffer(tiffPar);
            byte[] ret;
            try {
                ret = buffer.CopyArray();
            }
            finally {
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
            return ret;
        }
        
        public override BRAROZO.X4D.Imaging.CharBuffer GetMSBitmapBuffer() {
            // The bitmap buffer always uses B_ALIGN_2_LE_L2R, whatever DefaultPixelArrayFormat
            // reports.
            return this.GetPixelBuffer(PixelArrayFormat.B_ALIGN_2_LE_L2R);
        }
        
        /// <summary>
        /// This runs from Dispose(false) and releases the native image through Reset without
        /// disposing the holder.
        /// </summary>
        private void ReleaseOnFinalize() {
            this.Reset();
        }
        
        internal unsafe CIImage* GetNative() {
            return this.m_ImageBin.GetNative();
        }
        
        internal unsafe CIImage* ObtainNative() {
            return this.m_ImageBin.ObtainNative();
        }
        
        private BinNativeHolder Wrapper {
            get {
                return this.m_ImageBin;
            }
        }
        
        /// <summary>
        /// The header is always built in Binary mode and cached until ResetBitmapV4Info runs.
        /// Width, Height and resolution are read at the moment it is built.
        /// </summary>
        private unsafe BITMAPV4HEADER* ObtainMSBitmapV4Info() {
            if ((this.m_BMI == null)) {
                this.m_BMI = new BitmapHeaderWrapper(BitmapHeaderWrapper.Mode.Binary, this.Width, this.Height, this.XResolution, this.YResolution);
            }
            return this.m_BMI.GetNative();
        }
        
        private void ResetBitmapV4Info() {
            // The wrapper is disposed and then nulled, so repeated calls do nothing and the next
            // ObtainMSBitmapV4Info builds a fresh header.
            if ((this.m_BMI != null)) {
                this.m_BMI.Dispose();
            }
            this.m_BMI = null;
        }
        
        /// <summary>
        /// The disposing path runs Reset, then base.Dispose(true), then disposes the holder. Each
        /// step is in a finally block, so a throw in one does not skip the rest.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.ReleaseOnDispose();
                }
                finally {
                    try {
                        base.Dispose(true);
                    }
                    finally {
                        this.m_ImageBin.Dispose();
                    }
                }
            }
            else {
                try {
                    this.ReleaseOnFinalize();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }
    }
    
    public partial class ImageGrey : ImageBase, IDisposable {
        
        /// <summary>
        /// This is the only native holder in ImageGrey. Assign, Reset and Dispose are the methods
        /// that change it.
        /// </summary>
        private readonly GreyNativeHolder m_ImageGrey;
        
        private BitmapHeaderWrapper m_BMI;
        
        private void ReleaseOnDispose() {
            this.Reset();
        }
        
        /// <summary>
        /// This drops the header cache and then clears the holder, in the same order as the other
        /// image types.
        /// </summary>
        public override unsafe void Reset() {
            this.ResetBitmapV4Info();
            this.m_ImageGrey.Reset(null);
        }
        
        public override bool IsEmpty {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // The image is empty unless both dimensions are positive. A null holder pointer
                // makes both 0.
                return !((0 < this.Width) 
                                && (0 < this.Height));
            }
        }
        
        public override ImageType ImageType {
            get {
                return ImageType.ImageGrey;
            }
        }
        
        public override int BitsPerPixel {
            get {
                return 8;
            }
        }
        
        /// <summary>
        /// A null holder pointer gives a width of 0 instead of calling NativeImage.GetWidth.
        /// </summary>
        public override unsafe int Width {
            get {
                CIImageGrey* pImage = this.m_ImageGrey.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetWidth(pImage);
                }
                return result;
            }
        }
        
        public override unsafe int Height {
            get {
                CIImageGrey* pImage = this.m_ImageGrey.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetHeight(pImage);
                }
                return result;
            }
        }
        
        /// <summary>
        /// The resolution is read and written through the holder object, not its raw pointer.
        /// </summary>
        public override double XResolution {
            get {
                return NativeImage.GetXResolution(this.m_ImageGrey);
            }
            set {
                NativeImage.SetXResolution(this.m_ImageGrey, value);
            }
        }
        
        public override double YResolution {
            get {
                return NativeImage.GetYResolution(this.m_ImageGrey);
            }
            set {
                NativeImage.SetYResolution(this.m_ImageGrey, value);
            }
        }
        
        /// <summary>
        /// Both values are narrowed from double to float before they are passed to
        /// NativeImage.OverwriteResolution.
        /// </summary>
        public override unsafe void OverwriteImageResolution(double xResolution, double yResolution) {
            NativeImage.OverwriteResolution(this.m_ImageGrey.ObtainNative(), ((float)(xResolution)), ((float)(yResolution)));
        }
        
        public override unsafe IntPtr HImage {
            get {
                return new IntPtr(this.m_ImageGrey.GetNative());
            }
            set {
                // The IntPtr is cast to CIImageGrey* without any check, so it must point to a grey
                // native image. Assign then takes a reference to it.
                CIImageGrey* pImage = ((CIImageGrey*)(value.ToPointer()));
                this.Assign(pImage);
            }
        }
        
        public override PixelArrayFormat DefaultPixelArrayFormat {
            get {
                return PixelArrayFormat.G_ALIGN_4_LE_L2R;
            }
        }
        
        public override PixelArrayFormat PixelFormat {
            get {
                return this.DefaultPixelArrayFormat;
            }
        }
        
        /// <summary>
        /// The null check guards NativeImage.GetStride, so an empty ImageGrey reports a stride of
        /// 0.
        /// </summary>
        public override unsafe int Stride {
            get {
                if ((this.m_ImageGrey.GetNative() != null)) {
                    return NativeImage.GetStride(this.m_ImageGrey.GetNative());
                }
                else {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// An empty ImageGrey gives IntPtr.Zero for its pixel pointer.
        /// </summary>
        public override unsafe IntPtr BackBuffer {
            get {
                if ((this.m_ImageGrey.GetNative() != null)) {
                    return new IntPtr(NativeImage.GetPixels(this.m_ImageGrey.GetNative()));
                }
                else {
                    return IntPtr.Zero;
                }
            }
        }
        
        public override unsafe BRAROZO.X4D.Imaging.CharBuffer GetPixelBuffer(PixelArrayFormat format) {
            // The requested format is passed through unchecked, together with the holder's current
            // pointer.
            return PixelBufferIO.ImageToBuffer(this.m_ImageGrey.GetNative(), format);
        }
        
        public override BRAROZO.X4D.Imaging.CharBuffer GetMSBitmapBuffer() {
            // The bitmap buffer uses G_ALIGN_4_LE_L2R, the same value DefaultPixelArrayFormat
            // reports.
            return this.GetPixelBuffer(PixelArrayFormat.G_ALIGN_4_LE_L2R);
        }
        
        public override void ReadFromFile(string filePath) {
            this.ReadFromFile(filePath, FileFormat.Any);
        }
        
        public override void WriteToTiffFile(string filePath) {
            this.WriteToTiffFile(filePath, null);
        }
        
        public override ImageBase Copy() {
            return new ImageGrey(this);
        }
        
        public override byte[] WriteToTiffArray(TiffParams tiffPar) {
            // The native TIFF buffer is copied into a managed array and then disposed in the
            // finally block, even if CopyArray throws.
            BRAROZO.X4D.Imaging.CharBuffer buffer = this.WriteToTiffBuffer(tiffPar);
            byte[] ret;
            try {
                ret = buffer.CopyArray();
            }
            finally {
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
            return ret;
        }
        
        private void ReleaseOnFinalize() {
            this.Reset();
        }
        
        /// <summary>
        /// A reference is taken on a non-null pointer before the holder receives it. The header is
        /// dropped first so that it is never built from the old image once the new one is set.
        /// </summary>
        internal unsafe void Assign(CIImageGrey* image) {
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            this.ResetBitmapV4Info();
            this.m_ImageGrey.Reset(image);
            this.DebugCheckCoherence();
        }
        
        internal unsafe CIImageGrey* GetNative() {
            return this.m_ImageGrey.GetNative();
        }
        
        internal unsafe CIImageGrey* ObtainNative() {
            return this.m_ImageGrey.ObtainNative();
        }
        
        private GreyNativeHolder Wrapper {
            get {
                return this.m_ImageGrey;
            }
        }
        
        /// <summary>
        /// The wrapper is disposed and then nulled, so calling this again has no effect.
        /// </summary>
        private void ResetBitmapV4Info() {
            if ((this.m_BMI != null)) {
                this.m_BMI.Dispose();
            }
            this.m_BMI = null;
        }
        
        /// <summary>
        /// The disposing path runs Reset, then base.Dispose(true), then disposes the holder,
        /// chained through finally blocks. The finalizer path only resets and disposes the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.ReleaseOnDispose();
                }
                finally {
                    try {
                        base.Dispose(true);
                    }
                    finally {
                        this.m_ImageGrey.Dispose();
                    }
                }
            }
            else {
                try {
                    this.ReleaseOnFinalize();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }
    }
    
    public partial class ImageColor : ImageBase, IDisposable {
        
        /// <summary>
        /// This is the only native holder in ImageColor. Assign, Reset and Dispose are the methods
        /// that change it.
        /// </summary>
        private readonly ColorNativeHolder m_ImageColor;
        
        private BitmapHeaderWrapper m_BMI;
        
        private void ReleaseOnDispose() {
            this.Reset();
        }
        
        /// <summary>
        /// This drops the header cache and then clears the holder, in the same order as the other
        /// image types.
        /// </summary>
        public override unsafe void Reset() {
            this.ResetBitmapV4Info();
            this.m_ImageColor.Reset(null);
        }
        
        public override bool IsEmpty {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // The image is empty unless both dimensions are positive. An empty holder gives
                // 0x0.
                return !((0 < this.Width) 
                                && (0 < this.Height));
            }
        }
        
        public override ImageType ImageType {
            get {
                return ImageType.ImageColor;
            }
        }
        
        public override int BitsPerPixel {
            get {
                return 24;
            }
        }
        
        /// <summary>
        /// A null holder pointer gives a width of 0 instead of calling NativeImage.GetWidth.
        /// </summary>
        public override unsafe int Width {
            get {
                CIImageColour* pImage = this.m_ImageColor.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetWidth(pImage);
                }
                return result;
            }
        }
        
        public override unsafe int Height {
            get {
                CIImageColour* pImage = this.m_ImageColor.GetNative();
                int result;
                if ((pImage == null)) {
                    result = 0;
                }
                else {
                    result = NativeImage.GetHeight(pImage);
                }
                return result;
            }
        }
        
        /// <summary>
        /// The resolution is read and written through the holder object, not its raw pointer.
        /// </summary>
        public override double XResolution {
            get {
                return NativeImage.GetXResolution(this.m_ImageColor);
            }
            set {
                NativeImage.SetXResolution(this.m_ImageColor, value);
            }
        }
        
        public override double YResolution {
            get {
                return NativeImage.GetYResolution(this.m_ImageColor);
            }
            set {
                NativeImage.SetYResolution(this.m_ImageColor, value);
            }
        }
        
        public override unsafe void OverwriteImageResolution(double xResolution, double yResolution) {
            // Both values are narrowed from double to float before the native resolution is
            // overwritten.
            NativeImage.OverwriteResolution(this.m_ImageColor.ObtainNative(), ((float)(xResolution)), ((float)(yResolution)));
        }
        
        public override unsafe IntPtr HImage {
            get {
                return new IntPtr(this.m_ImageColor.GetNative());
            }
            set {
                // The IntPtr is cast to CIImageColour* without any check, so it must point to a
                // color native image.
                CIImageColour* pImage = ((CIImageColour*)(value.ToPointer()));
                this.Assign(pImage);
            }
        }
        
        public override PixelArrayFormat DefaultPixelArrayFormat {
            get {
                return PixelArrayFormat.Color_RGB;
            }
        }
        
        /// <summary>
        /// The null check guards NativeImage.GetStride, so an empty ImageColor reports a stride of
        /// 0.
        /// </summary>
        public override unsafe int Stride {
            get {
                if ((this.m_ImageColor.GetNative() != null)) {
                    return NativeImage.GetStride(this.m_ImageColor.GetNative());
                }
                else {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// An empty ImageColor gives IntPtr.Zero for its pixel pointer.
        /// </summary>
        public override unsafe IntPtr BackBuffer {
            get {
                if ((this.m_ImageColor.GetNative() != null)) {
                    return new IntPtr(NativeImage.GetPixels(this.m_ImageColor.GetNative()));
                }
                else {
                    return IntPtr.Zero;
                }
            }
        }
        
        public override unsafe BRAROZO.X4D.Imaging.CharBuffer GetPixelBuffer(PixelArrayFormat format) {
            // This is the only typed GetPixelBuffer that checks its format. Anything other than
            // Color_RGB goes to NativeMethods.RaiseError before any conversion is attempted.
            if ((format != PixelArrayFormat.Color_RGB)) {
                NativeMethods.RaiseError("Invalid PixelArrayFormat, expected color.");
            }
            return PixelBufferIO.ImageToBuffer(this.m_ImageColor.GetNative(), format);
        }
        
        public override BRAROZO.X4D.Imaging.CharBuffer GetMSBitmapBuffer() {
            return this.GetPixelBuffer(PixelArrayFormat.Color_RGB);
        }
        
        public override void ReadFromFile(string filePath) {
            this.ReadFromFile(filePath, FileFormat.Any);
        }
        
        public override void WriteToTiffFile(string filePath) {
            this.WriteToTiffFile(filePath, null);
        }
        
        public override ImageBase Copy() {
            return new ImageColor(this);
        }
        
        public override byte[] WriteToTiffArray(TiffParams tiffPar) {
            // The native TIFF buffer is copied into a managed array and then disposed in the
            // finally block, even if CopyArray throws.
            BRAROZO.X4D.Imaging.CharBuffer buffer = this.WriteToTiffBuffer(tiffPar);
            byte[] ret;
            try {
                ret = buffer.CopyArray();
            }
            finally {
                if ((buffer != null)) {
                    buffer.Dispose();
                }
            }
            return ret;
        }
        
        public override ImageBase GetScaledImage(double scaleX, double scaleY, InterpolationMode quality) {
            // Adding 0.5 before the int cast rounds positive results half up. For example, a width
            // of 101 scaled by 0.5 gives 50.5 + 0.5 = 51.0, so 51. A width of 100 scaled by 0.333
            // gives 33.3 + 0.5 = 33.8, which truncates to 33.
            int newWidth = ((int)(((this.Width * scaleX) 
                            + 0.5)));
            int newHeight = ((int)(((this.Height * scaleY) 
                            + 0.5)));
            // The scaled size is handed to GetResizedImage together with the interpolation
            // quality.
            return this.GetResizedImage(newWidth, newHeight, quality);
        }
        
        private void ReleaseOnFinalize() {
            this.Reset();
        }
        
        /// <summary>
        /// A reference is taken on a non-null pointer first, then the old header is dropped, and
        /// only then does the holder receive the new pointer. The coherence check runs last.
        /// </summary>
        internal unsafe void Assign(CIImageColour* image) {
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            this.ResetBitmapV4Info();
            this.m_ImageColor.Reset(image);
            this.DebugCheckCoherence();
        }
        
        internal unsafe CIImageColour* GetNative() {
            return this.m_ImageColor.GetNative();
        }
        
        internal unsafe CIImageColour* ObtainNative() {
            return this.m_ImageColor.ObtainNative();
        }
        
        private ColorNativeHolder Wrapper {
            get {
                return this.m_ImageColor;
            }
        }
        
        /// <summary>
        /// The wrapper is disposed and then nulled, so a repeated call finds null and does nothing.
        /// </summary>
        private void ResetBitmapV4Info() {
            if ((this.m_BMI != null)) {
                this.m_BMI.Dispose();
            }
            this.m_BMI = null;
        }
        
        /// <summary>
        /// The disposing path runs Reset, then base.Dispose(true), then disposes the holder. Each
        /// step is in a finally block so that a throw in one does not skip the rest.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.ReleaseOnDispose();
                }
                finally {
                    try {
                        base.Dispose(true);
                    }
                    finally {
                        this.m_ImageColor.Dispose();
                    }
                }
            }
            else {
                try {
                    this.ReleaseOnFinalize();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }
    }
    
    public partial class NativeCharBuffer : IDisposable {
        
        /// <summary>
        /// This is a raw pointer to the native buffer. It starts as null in the constructor, and
        /// Reset(null) returns it to null.
        /// </summary>
        private unsafe BRAROZO.X4D.Imaging.CECCharBuffer* m_Native;
        
        public unsafe NativeCharBuffer() {
            this.m_Native = null;
        }
        
        /// <summary>
        /// This forwards null to the Reset(pointer) overload.
        /// </summary>
        public unsafe void Reset() {
            this.Reset(null);
        }
        
        public unsafe BRAROZO.X4D.Imaging.CECCharBuffer* GetNative() {
            return this.m_Native;
        }
        
        [HandleProcessCorruptedStateExceptions()]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Reset(null);
            }
            else {
                this.Reset(null);
            }
        }
        
        public void Dispose() {
            // Dispose(true) runs first. SuppressFinalize then keeps the finalizer from running
            // Dispose(false) again on an object that is already released.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
