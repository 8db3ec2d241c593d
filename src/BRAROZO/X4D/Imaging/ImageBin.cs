/*
 * Wraps a native bilevel image, at 1 bit a pixel, held in m_ImageBin. Native images come in
 * through Assign, which takes a reference of its own, drops the cached bitmap header and checks
 * coherence. Reads and pixel buffers first pass through AssignNative, which refuses any other
 * type. Crops, scales and rotations return new ImageBin objects around the native result, and
 * writes hand the native image to the TIFF or JPEG code.
 */
namespace BRAROZO.X4D.Imaging {
    using System;
    using System.Diagnostics;
    using System.Windows;
    
    
    public partial class ImageBin {
        
        public ImageBin() {
            this.m_ImageBin = new BinNativeHolder();
        }
        
        /// <summary>
        /// A copy of the image's pixels and resolution.
        /// </summary>
        public unsafe ImageBin(ImageBin image) : this() {
            // The source is bilevel, so its copy is cast straight to CIImage* without CheckType.
            this.Assign(((CIImage*)(CIImageData.Copy(NativeMethods.Native(image)))));
        }
        
        /// <summary>
        /// Shares the native image: this object takes its own reference to it.
        /// </summary>
        internal unsafe ImageBin(CIImage* image) : this() {
            this.Assign(image);
        }
        
        ~ImageBin() {
            this.Dispose(false);
        }
        
        public override unsafe void Create(int width, int height) {
            // One bit a pixel gives a bilevel image, and Assign puts it in place of whatever the
            // holder had.
            this.Assign(((CIImage*)(CIImageData.New(width, height, 1))));
        }
        
        /// <summary>
        /// A null pointer skips the native call and empties the holder.
        /// </summary>
        internal unsafe void Assign(CIImage* image) {
            // The reference is taken before the holder changes, so the holder owns one of its own.
            // A null pointer skips AddRef and only empties the holder.
            if ((image != null)) {
                NativeImage.AddRef(image);
            }
            // The cached bitmap header describes the old size and resolution, so it is dropped
            // before the new image is kept.
            this.ResetBitmapV4Info();
            this.m_ImageBin.Reset(image);
            this.DebugCheckCoherence();
        }
        
        /// <summary>
        /// A native image of another type is refused.
        /// </summary>
        private unsafe void AssignNative(CIImageData* image) {
            // CheckType refuses a grey or colour result, such as one read from a colour JPEG,
            // before the cast to CIImage*.
            this.Assign(((CIImage*)(NativeMethods.CheckType(image, ImageType.ImageBin))));
        }
        
        [Conditional("DEBUG")]
        private unsafe void DebugCheckCoherence() {
            // An empty holder passes. Otherwise the native image's bits a pixel must give this
            // object's ImageType.
            Debug.Assert(((this.GetNative() == null) 
                            || (NativeMethods.TypeOf(NativeMethods.Native(this)) == this.ImageType)));
        }
        
        public override unsafe IntPtr MSBitmapV4Info {
            get {
                return new IntPtr(this.ObtainMSBitmapV4Info());
            }
        }
        
        public override void SetPixelArray(PixelArrayFormat format, byte[] pixelArray, int width, int height, double resolutionX, double resolutionY) {
            // The array is copied into a native CharBuffer, which is disposed when SetPixelBuffer
            // returns.
            using (CharBuffer buffer = new CharBuffer(pixelArray)) {
                this.SetPixelBuffer(format, buffer, width, height, resolutionX, resolutionY);
            }
        }
        
        public override unsafe void SetPixelBuffer(PixelArrayFormat format, CharBuffer pixelArray, int width, int height, double resolutionX, double resolutionY) {
            // A format whose pixels are not bilevel yields a native image of another type, which
            // AssignNative refuses.
            this.AssignNative(PixelBufferIO.BufferToImage(format, pixelArray, width, height, resolutionX, resolutionY));
        }
        
        public override byte[] GetPixelArray(PixelArrayFormat format) {
            using (CharBuffer buffer = this.GetPixelBuffer(format)) {
                return buffer.CopyArray();
            }
        }
        
        public override unsafe void ReadFromFile(string filePath, FileFormat fileFormat) {
            // With FileFormat.Any the format is detected. A file that decodes to grey or colour is
            // refused and the image is not replaced.
            this.AssignNative(NativeMethods.ReadImage(filePath, fileFormat));
        }
        
        public override unsafe void ReadFromBuffer(CharBuffer buffer) {
            this.AssignNative(NativeMethods.ReadImage(buffer));
        }
        
        public override void ReadFromBuffer(byte[] buffer) {
            using (CharBuffer native = new CharBuffer(buffer)) {
                this.ReadFromBuffer(native);
            }
        }
        
        public override void WriteToFile(string filePath) {
            // This always writes TIFF with no TiffParams.
            this.WriteToTiffFile(filePath, null);
        }
        
        public override unsafe void WriteToTiffFile(string filePath, TiffParams tiffPar) {
            TiffIO.ToTiff(NativeMethods.Native(this), filePath, tiffPar);
        }
        
        public override unsafe CharBuffer WriteToTiffBuffer(TiffParams tiffPar) {
            return TiffIO.ToTiff(NativeMethods.Native(this), null, tiffPar);
        }
        
        public override unsafe void WriteToJpegFile(string filePath, JpegParams jpegPar) {
            JpegIO.ImageToJpegFile(NativeMethods.Native(this), filePath, jpegPar);
        }
        
        public override unsafe CharBuffer WriteToJpegBuffer(JpegParams jpegPar) {
            return JpegIO.ImageToJpegBuffer(NativeMethods.Native(this), jpegPar);
        }
        
        public override unsafe ImageBase CopyRect(Int32Rect rect) {
            // The crop is cast to CIImage* with no CheckType and wrapped in a new ImageBin, whose
            // constructor takes its own reference.
            return new ImageBin(((CIImage*)(NativeMethods.CopyRect(this, rect))));
        }
        
        public override void FillWhite() {
            // The rectangle is the whole image: true fills it white and false fills it black.
            NativeMethods.Fill(this, new Int32Rect(0, 0, this.Width, this.Height), true);
        }
        
        public override void FillBlack() {
            NativeMethods.Fill(this, new Int32Rect(0, 0, this.Width, this.Height), false);
        }
        
        public override void FillRectWhite(Int32Rect rect) {
            NativeMethods.Fill(this, rect, true);
        }
        
        public override void FillRectBlack(Int32Rect rect) {
            NativeMethods.Fill(this, rect, false);
        }
        
        public override unsafe ImageBase GetScaledImage(double scaleX, double scaleY, InterpolationMode quality) {
            // The scaled result is cast to CIImage* unchecked and wrapped in a new ImageBin. This
            // image keeps its pixels.
            return new ImageBin(((CIImage*)(NativeMethods.Scale(this, scaleX, scaleY, quality))));
        }
        
        public override unsafe ImageBase GetRotatedImage(double degreesCCW, ImageRotationParams @params) {
            // The rotated result is wrapped the same way, with the angle counted
            // counter-clockwise.
            return new ImageBin(((CIImage*)(NativeMethods.Rotate(this, degreesCCW, @params))));
        }
    }
}
