/*
 * Wraps a native grey image, at 8 bits a pixel, held in m_ImageGrey. Native images come in through
 * Assign. Reads and pixel buffers first pass through AssignNative, which refuses bilevel and
 * colour results. A bitmap header in Greyscale mode is built on first request and kept in m_BMI.
 * Crops, scales and rotations return new ImageGrey objects around their native results, and writes
 * hand the native image to the TIFF or JPEG code.
 */
namespace BRAROZO.X4D.Imaging {
    using System;
    using System.Diagnostics;
    using System.Windows;
    
    
    public partial class ImageGrey {
        
        public ImageGrey() {
            this.m_ImageGrey = new GreyNativeHolder();
        }
        
        /// <summary>
        /// A copy of the image's pixels and resolution.
        /// </summary>
        public unsafe ImageGrey(ImageGrey image) : this() {
            // The copy keeps the source's 8 bits a pixel, so it is cast straight to CIImageGrey*.
            this.Assign(((CIImageGrey*)(CIImageData.Copy(NativeMethods.Native(image)))));
        }
        
        /// <summary>
        /// Shares the native image: this object takes its own reference to it.
        /// </summary>
        internal unsafe ImageGrey(CIImageGrey* image) : this() {
            this.Assign(image);
        }
        
        ~ImageGrey() {
            this.Dispose(false);
        }
        
        public override unsafe void Create(int width, int height) {
            // Eight bits a pixel gives the grey type, and Assign puts the new image in place of
            // the held one.
            this.Assign(((CIImageGrey*)(CIImageData.New(width, height, 8))));
        }
        
        /// <summary>
        /// A native image of another type is refused.
        /// </summary>
        private unsafe void AssignNative(CIImageData* image) {
            // CheckType refuses a bilevel or colour result, such as one read from a colour TIFF,
            // before the cast to CIImageGrey*.
            this.Assign(((CIImageGrey*)(NativeMethods.CheckType(image, ImageType.ImageGrey))));
        }
        
        [Conditional("DEBUG")]
        private unsafe void DebugCheckCoherence() {
            // This runs only in debug builds. An empty holder passes; otherwise the native image's
            // bits a pixel must give ImageGrey.
            Debug.Assert(((this.GetNative() == null) 
                            || (NativeMethods.TypeOf(NativeMethods.Native(this)) == this.ImageType)));
        }
        
        private unsafe BITMAPV4HEADER* ObtainMSBitmapV4Info() {
            // The header is built from the width, height and resolution at the first call. It is
            // reused for as long as m_BMI stays set.
            if ((this.m_BMI == null)) {
                this.m_BMI = new BitmapHeaderWrapper(BitmapHeaderWrapper.Mode.Greyscale, this.Width, this.Height, this.XResolution, this.YResolution);
            }
            return this.m_BMI.GetNative();
        }
        
        public override unsafe IntPtr MSBitmapV4Info {
            get {
                // The IntPtr wraps the header pointer held by m_BMI, so callers get the same
                // address until m_BMI is cleared.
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
            // A pixel format that yields a bilevel or colour image makes AssignNative refuse the
            // result.
            this.AssignNative(PixelBufferIO.BufferToImage(format, pixelArray, width, height, resolutionX, resolutionY));
        }
        
        public override byte[] GetPixelArray(PixelArrayFormat format) {
            using (CharBuffer buffer = this.GetPixelBuffer(format)) {
                return buffer.CopyArray();
            }
        }
        
        public override unsafe void ReadFromFile(string filePath, FileFormat fileFormat) {
            // With FileFormat.Any the format is detected. A file that decodes to bilevel or colour
            // is refused.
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
            // The crop is cast unchecked to CIImageGrey* and wrapped in a new ImageGrey, which
            // takes its own reference.
            return new ImageGrey(((CIImageGrey*)(NativeMethods.CopyRect(this, rect))));
        }
        
        public override void FillWhite() {
            // The rectangle spans the whole image. true fills white and false fills black.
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
            // The scale factors are relative, so 0.5 and 0.5 on a 400 by 300 image ask for about
            // 200 by 150. The result is cast unchecked and wrapped in a new ImageGrey.
            return new ImageGrey(((CIImageGrey*)(NativeMethods.Scale(this, scaleX, scaleY, quality))));
        }
        
        public override unsafe ImageBase GetRotatedImage(double degreesCCW, ImageRotationParams @params) {
            // The rotated native result, turned counter-clockwise by the given degrees, is wrapped
            // in a new ImageGrey, and this image is unchanged.
            return new ImageGrey(((CIImageGrey*)(NativeMethods.Rotate(this, degreesCCW, @params))));
        }
    }
}
