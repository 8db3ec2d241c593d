/*
 * Wraps one native image whose type can change at run time: bilevel, grey or colour. m_ImageType
 * names the current type, and only the holder of that type may hold a native pointer, which
 * DebugCheckCoherence asserts in debug builds. Creating, copying, reading, setting pixels and
 * attaching all end in SetNativeImage, which picks the typed Assign overload for the type. Members
 * that read or change the image branch on m_ImageType to reach the right holder. Crops, scales and
 * rotations go through FromNative, so each result takes the type its bits a pixel give.
 */
namespace BRAROZO.X4D.Imaging {
    using System;
    using System.Diagnostics;
    using System.Windows;
    
    
    public partial class Image {
        
        /// <summary>
        /// An empty image of no type.
        /// </summary>
        public Image() {
            // The image starts with no type and three empty holders, so the coherence rule already
            // holds before any image is assigned.
            this.m_ImageType = ImageType.ImageNone;
            this.m_ImageBin = new BinNativeHolder();
            this.m_ImageGrey = new GreyNativeHolder();
            this.m_ImageColor = new ColorNativeHolder();
        }
        
        /// <summary>
        /// A copy of the image's pixels and resolution, of its type.
        /// </summary>
        public unsafe Image(Image image) : this() {
            // The copy comes back as an untyped pointer, so AssignNative learns its type from the
            // copy itself. The new object therefore matches the source's type without a branch
            // here.
            this.AssignNative(CIImageData.Copy(NativeMethods.Native(image)));
        }
        
        /// <summary>
        /// Passing false tells Dispose that the call comes from the finalizer.
        /// </summary>
        ~Image() {
            this.Dispose(false);
        }
        
        /// <summary>
        /// A new white image of the type; an image of no type is refused.
        /// </summary>
        public unsafe void Create(int width, int height, ImageType imageType) {
            // Bits a pixel follow the type: 1 for bilevel, 8 for grey and 24 for colour. For
            // example, Create(640, 480, ImageType.ImageGrey) asks CIImageData.New for 640 by 480
            // at 8 bits. ImageNone, or any other value, goes to ThrowInvalidInternalFormat.
            if ((imageType == ImageType.ImageBin)) {
                this.Assign(((CIImage*)(CIImageData.New(width, height, 1))));
            }
            else {
                if ((imageType == ImageType.ImageGrey)) {
                    this.Assign(((CIImageGrey*)(CIImageData.New(width, height, 8))));
                }
                else {
                    if ((imageType == ImageType.ImageColor)) {
                        this.Assign(((CIImageColour*)(CIImageData.New(width, height, 24))));
                    }
                    else {
                        this.ThrowInvalidInternalFormat();
                    }
                }
            }
        }
        
        /// <summary>
        /// Shares the native image, which must be of the type, taking a reference to it. A null
        /// pointer of no type empties the image.
        /// </summary>
        internal unsafe void SetNativeImage(IntPtr image, ImageType imageType) {
            // The pointer is cast to the struct of the named type with no check. The caller must
            // therefore pass the type that the native image really has.
            if ((imageType == ImageType.ImageBin)) {
                this.Assign(((CIImage*)(image.ToPointer())));
            }
            else {
                if ((imageType == ImageType.ImageGrey)) {
                    this.Assign(((CIImageGrey*)(image.ToPointer())));
                }
                else {
                    if ((imageType == ImageType.ImageColor)) {
                        this.Assign(((CIImageColour*)(image.ToPointer())));
                    }
                    else {
                        // A non-null pointer with no type is refused before it reaches Reset. Only
                        // a null pointer of no type empties the image.
                        if ((image != IntPtr.Zero)) {
                            this.ThrowInvalidInternalFormat();
                        }
                        this.Reset();
                    }
                }
            }
        }
        
        /// <summary>
        /// Takes the native image in the type its bits a pixel give.
        /// </summary>
        internal unsafe void AssignNative(CIImageData* image) {
            // TypeOf reads the type from the native image, so callers that get untyped results
            // from reads, copies and conversions need not know what came back.
            this.SetNativeImage(new IntPtr(image), NativeMethods.TypeOf(image));
        }
        
        /// <summary>
        /// Each derived native result becomes a fresh Image of whatever type that result has, and
        /// this image is left as it was.
        /// </summary>
        private static unsafe Image FromNative(CIImageData* image) {
            Image ret = new Image();
            ret.AssignNative(image);
            return ret;
        }
        
        /// <summary>
        /// The typed image's native pointer goes to Assign without a pixel copy, and the overload
        /// chosen by the argument's type gives this image that type.
        /// </summary>
        public unsafe void Attach(ImageBin image) {
            this.Assign(image.ObtainNative());
        }
        
        public unsafe void Attach(ImageGrey image) {
            this.Assign(image.ObtainNative());
        }
        
        public unsafe void Attach(ImageColor image) {
            this.Assign(image.ObtainNative());
        }
        
        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from release builds. The assert
        /// requires every holder that has a pointer to match m_ImageType, so at most one holder is
        /// filled.
        /// </summary>
        [Conditional("DEBUG")]
        private unsafe void DebugCheckCoherence() {
            Debug.Assert((((this.m_ImageBin.GetNative() == null) 
                            || (this.m_ImageType == ImageType.ImageBin)) 
                            && ((this.m_ImageGrey.GetNative() == null) 
                            || (this.m_ImageType == ImageType.ImageGrey)) 
                            && ((this.m_ImageColor.GetNative() == null) 
                            || (this.m_ImageType == ImageType.ImageColor))));
        }
        
        public override double XResolution {
            get {
                // Bilevel and grey read their own holders. Every other type, ImageNone included,
                // reads the colour holder.
                return (this.m_ImageType == ImageType.ImageBin) ? NativeImage.GetXResolution(this.m_ImageBin) 
                    : (this.m_ImageType == ImageType.ImageGrey) ? NativeImage.GetXResolution(this.m_ImageGrey) : NativeImage.GetXResolution(this.m_ImageColor);
            }
            set {
                // The branching is the same as in the getter: any type other than bilevel or grey
                // sets the colour holder.
                if ((this.m_ImageType == ImageType.ImageBin)) {
                    NativeImage.SetXResolution(this.m_ImageBin, value);
                }
                else {
                    if ((this.m_ImageType == ImageType.ImageGrey)) {
                        NativeImage.SetXResolution(this.m_ImageGrey, value);
                    }
                    else {
                        NativeImage.SetXResolution(this.m_ImageColor, value);
                    }
                }
            }
        }
        
        public override double YResolution {
            get {
                return (this.m_ImageType == ImageType.ImageBin) ? NativeImage.GetYResolution(this.m_ImageBin) 
                    : (this.m_ImageType == ImageType.ImageGrey) ? NativeImage.GetYResolution(this.m_ImageGrey) : NativeImage.GetYResolution(this.m_ImageColor);
            }
            set {
                if ((this.m_ImageType == ImageType.ImageBin)) {
                    NativeImage.SetYResolution(this.m_ImageBin, value);
                }
                else {
                    if ((this.m_ImageType == ImageType.ImageGrey)) {
                        NativeImage.SetYResolution(this.m_ImageGrey, value);
                    }
                    else {
                        NativeImage.SetYResolution(this.m_ImageColor, value);
                    }
                }
            }
        }
        
        /// <summary>
        /// An image of no type is refused.
        /// </summary>
        public override unsafe void OverwriteImageResolution(double xResolution, double yResolution) {
            // Unlike the resolution setters, this names each type and sends ImageNone to
            // ThrowInvalidInternalFormat. Values are narrowed to float: 300.0 stays exact, while a
            // value such as 299.123456789 keeps only about seven significant digits.
            if ((this.m_ImageType == ImageType.ImageBin)) {
                NativeImage.OverwriteResolution(this.ObtainNativeBin(), ((float)(xResolution)), ((float)(yResolution)));
            }
            else {
                if ((this.m_ImageType == ImageType.ImageGrey)) {
                    NativeImage.OverwriteResolution(this.ObtainNativeGrey(), ((float)(xResolution)), ((float)(yResolution)));
                }
                else {
                    if ((this.m_ImageType == ImageType.ImageColor)) {
                        NativeImage.OverwriteResolution(this.ObtainNativeColor(), ((float)(xResolution)), ((float)(yResolution)));
                    }
                    else {
                        this.ThrowInvalidInternalFormat();
                    }
                }
            }
        }
        
        public override PixelArrayFormat PixelFormat {
            get {
                return this.DefaultPixelArrayFormat;
            }
        }
        
        public override unsafe IntPtr MSBitmapV4Info {
            get {
                return new IntPtr(this.ObtainMSBitmapV4Info());
            }
        }
        
        /// <summary>
        /// The image takes the format's type.
        /// </summary>
        public override unsafe void SetPixelBuffer(PixelArrayFormat format, CharBuffer pixelArray, int width, int height, double resolutionX, double resolutionY) {
            // BufferToImage builds a native image from the raw pixels in the given format.
            // AssignNative then gives this image that image's type, so the format passed here can
            // change this image's type.
            this.AssignNative(PixelBufferIO.BufferToImage(format, pixelArray, width, height, resolutionX, resolutionY));
        }
        
        public override byte[] GetPixelArray(PixelArrayFormat format) {
            // The CharBuffer from GetPixelBuffer is disposed once CopyArray has copied its bytes
            // into a managed array.
            using (CharBuffer buffer = this.GetPixelBuffer(format)) {
                return buffer.CopyArray();
            }
        }
        
        /// <summary>
        /// An image of no type answers as bilevel, with an empty buffer.
        /// </summary>
        public override unsafe CharBuffer GetPixelBuffer(PixelArrayFormat format) {
            // Grey and colour go to their own holders. Bilevel and ImageNone both reach the
            // bilevel holder, which answers an empty image with an empty buffer.
            if ((this.m_ImageType == ImageType.ImageGrey)) {
                return PixelBufferIO.ImageToBuffer(this.GetNativeGrey(), format);
            }
            else {
                if ((this.m_ImageType == ImageType.ImageColor)) {
                    return PixelBufferIO.ImageToBuffer(this.GetNativeColor(), format);
                }
                else {
                    return PixelBufferIO.ImageToBuffer(this.GetNativeBin(), format);
                }
            }
        }
        
        /// <summary>
        /// The image takes the file's type.
        /// </summary>
        public override unsafe void ReadFromFile(string filePath, FileFormat fileFormat) {
            // With FileFormat.Any the format is detected. Whatever type the file decodes to
            // becomes this image's type, replacing the previous one.
            this.AssignNative(NativeMethods.ReadImage(filePath, fileFormat));
        }
        
        public override unsafe void ReadFromBuffer(CharBuffer buffer) {
            this.AssignNative(NativeMethods.ReadImage(buffer));
        }
        
        public override void ReadFromBuffer(byte[] buffer) {
            // The CharBuffer holds a native copy of the bytes and is disposed when the read
            // returns.
            using (CharBuffer native = new CharBuffer(buffer)) {
                this.ReadFromBuffer(native);
            }
        }
        
        public override void WriteToFile(string filePath) {
            // This always writes TIFF with no TiffParams, whatever extension the path has.
            this.WriteToTiffFile(filePath, null);
        }
        
        public override unsafe void WriteToTiffFile(string filePath, TiffParams tiffPar) {
            // ToTiff is given the file path here. WriteToTiffBuffer passes null instead and gets
            // the encoded bytes back as a CharBuffer.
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
            // The cropped native image is wrapped by FromNative in a new Image of its own type,
            // and this image is unchanged.
            return FromNative(NativeMethods.CopyRect(this, rect));
        }
        
        public override void FillWhite() {
            // The rectangle spans the whole image, for example (0, 0, 100, 50) for a 100 by 50
            // image. true fills white and false fills black.
            NativeMethods.Fill(this, new Int32Rect(0, 0, this.Width, this.Height), true);
        }
        
        public override void FillBlack() {
            NativeMethods.Fill(this, new Int32Rect(0, 0, this.Width, this.Height), false);
        }
        
        public override void FillRectWhite(Int32Rect rect) {
            // Only the given rectangle is filled, white because of true. FillRectBlack below
            // passes false.
            NativeMethods.Fill(this, rect, true);
        }
        
        public override void FillRectBlack(Int32Rect rect) {
            NativeMethods.Fill(this, rect, false);
        }
        
        public override unsafe ImageBase GetScaledImage(double scaleX, double scaleY, InterpolationMode quality) {
            // The factors and interpolation mode go to NativeMethods.Scale, and the result comes
            // back as a new Image.
            return FromNative(NativeMethods.Scale(this, scaleX, scaleY, quality));
        }
        
        public override unsafe ImageBase GetRotatedImage(double degreesCCW, ImageRotationParams @params) {
            // The angle is in degrees counter-clockwise, and the rotated result is a new Image.
            return FromNative(NativeMethods.Rotate(this, degreesCCW, @params));
        }
    }
}
