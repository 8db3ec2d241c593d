/*
 * Keeps the geometry for showing an Image inside a display area and converts points and rectangles
 * between image pixels and display pixels. Width and Height give the display size.
 * UpdateVirtualDisplaySize then records the size of the scaled bitmap and centres it in a virtual
 * area at least as large as the display. The four conversion methods scale by bitmap size over
 * image size and shift by that centring offset. GetScaleFactors picks factors from the fit mode or
 * the zoom, but the conversions read only the stored bitmap size, so the two agree only after that
 * size has been updated. The dispose path releases the native GDI handles held in fields.
 */
namespace BRAROZO.X4D.Imaging
{

    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using BRAROZO.X4D.Base;

    public class ImageDisplay : IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed with this object; its Width and Height are the
        /// denominators of every conversion scale.
        /// </summary>
        private Image m_Image;
        private ImageFit m_ImageFit;
        /// <summary>
        /// Display area size, set only through the Width and Height properties; read by
        /// UpdateVirtualDisplaySize and GetScaleFactors.
        /// </summary>
        private int m_DisplayWidth;
        private int m_DisplayHeight;
        /// <summary>
        /// Larger of display size and bitmap size on each axis, so the scaled bitmap always fits
        /// inside it.
        /// </summary>
        private int m_VirtualWidth;
        private int m_VirtualHeight;
        /// <summary>
        /// Top-left corner of the scaled bitmap inside the virtual area. It is added when going to
        /// display coordinates and subtracted when going back.
        /// </summary>
        private int m_BitmapOffsetX;
        private int m_BitmapOffsetY;
        /// <summary>
        /// Scaled bitmap size as last passed to UpdateVirtualDisplaySize; zero after
        /// SetEmptyDisplay.
        /// </summary>
        private int m_BitmapWidth;
        private int m_BitmapHeight;
        private bool m_ZoomActive;
        /// <summary>
        /// Uniform factor that GetScaleFactors returns while m_ZoomActive is set; it is kept, not
        /// reset, when zoom is turned off.
        /// </summary>
        private double m_Zoom;
        /// <summary>
        /// Native GDI handles and buffers; CleanupDisplayResNoExcept deletes or frees them and sets
        /// each field back to null.
        /// </summary>
        private unsafe HDC__* m_VirtualDC;
        private unsafe HBITMAP__* m_VisibleBmp;
        private unsafe HBRUSH__* m_Brush;
        private unsafe byte* m_VisibleBytes;
        private unsafe tagBITMAPINFO* m_BMI;
        private uint m_RasterOp;

        /// <summary>
        /// Starts with zero display size, fit-to-largest-dimension and zoom off at 1.0.
        /// SetEmptyDisplay runs while m_VisibleBmp is still null, so here it only zeroes the bitmap
        /// geometry.
        /// </summary>
        public unsafe ImageDisplay()
        {
            this.m_DisplayWidth = 0;
            this.m_DisplayHeight = 0;
            this.m_VirtualWidth = 0;
            this.m_VirtualHeight = 0;
            this.m_ImageFit = ImageFit.FitMaxDimension;
            this.m_ZoomActive = false;
            this.m_Zoom = 1.0;
            this.m_VirtualDC = null;
            this.m_BMI = null;
            this.m_Brush = null;
            this.SetEmptyDisplay();
            this.m_RasterOp = 0xcc0020;
            this.m_Image = new Image();
        }

        /// <summary>
        /// Runs only if Dispose was not called, and takes the false path, which cleans the native
        /// display resources without touching m_Image.
        /// </summary>
        ~ImageDisplay()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Cleanup for an explicit Dispose: the owned image is disposed first, then the native
        /// display resources.
        /// </summary>
        private void ReleaseManaged()
        {
            if (this.m_Image != null)
            {
                this.m_Image.Dispose();
            }
            this.CleanupDisplayResNoExcept();
        }

        /// <summary>
        /// Zeroes the bitmap and virtual geometry and deletes the visible bitmap. Display size, fit
        /// mode and zoom are left unchanged.
        /// </summary>
        public unsafe void SetEmptyDisplay()
        {
            this.m_BitmapOffsetX = 0;
            this.m_BitmapOffsetY = 0;
            this.m_BitmapWidth = 0;
            this.m_BitmapHeight = 0;
            this.m_VirtualWidth = 0;
            this.m_VirtualHeight = 0;
            this.DeleteVisibleBmp();
            this.m_VisibleBytes = null;
        }

        /// <summary>
        /// Virtual size is the larger of display and bitmap on each axis, and the offset centres
        /// the bitmap using integer division. Example: display 800x600 with bitmap 400x300 gives
        /// virtual 800x600 and offset (200,150). Bitmap 1000x301 gives virtual 1000x600 and offset
        /// (0,149), because 299/2 rounds down. Display Width and Height are read here, so set them
        /// first.
        /// </summary>
        public void UpdateVirtualDisplaySize(int newBitmapWidth, int newBitmapHeight)
        {
            this.m_BitmapWidth = newBitmapWidth;
            this.m_BitmapHeight = newBitmapHeight;
            this.m_VirtualWidth = (newBitmapWidth <= this.m_DisplayWidth) ? this.m_DisplayWidth : newBitmapWidth;
            this.m_VirtualHeight = (newBitmapHeight <= this.m_DisplayHeight) ? this.m_DisplayHeight : newBitmapHeight;
            this.m_BitmapOffsetX = Math.Abs(this.m_VirtualWidth - newBitmapWidth) / 2;
            this.m_BitmapOffsetY = Math.Abs(this.m_VirtualHeight - newBitmapHeight) / 2;
        }

        /// <summary>
        /// Deletes the visible bitmap, frees the bitmap info block, then deletes the DC and brush.
        /// Each field is nulled afterwards, so a repeated call skips the GDI deletes.
        /// </summary>
        private unsafe void CleanupDisplayResNoExcept()
        {
            this.SetEmptyDisplay();
            NativeMethods.Free(this.m_BMI);
            this.m_BMI = null;
            if (this.m_VirtualDC != null)
            {
                DeleteDC(this.m_VirtualDC);
            }
            this.m_VirtualDC = null;
            if (this.m_Brush != null)
            {
                DeleteObject(this.m_Brush);
            }
            this.m_Brush = null;
        }

        /// <summary>
        /// Deletes the GDI bitmap if one is held and clears the field, so a second call does
        /// nothing.
        /// </summary>
        private unsafe void DeleteVisibleBmp()
        {
            if (this.m_VisibleBmp != null)
            {
                DeleteObject(this.m_VisibleBmp);
            }
            this.m_VisibleBmp = null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.CleanupDisplayResNoExcept();
            }
        }

        /// <summary>
        /// Suppresses finalization after the full cleanup, so the finalizer's narrower path never
        /// runs for an object that was already disposed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns (1,1) unless the image and the display both have positive width and height. With
        /// zoom on, both axes use m_Zoom. Otherwise the per-axis ratios of display size to image
        /// size are combined according to the fit mode.
        /// </summary>
        public Double2D GetScaleFactors()
        {
            if (((this.m_Image != null) ? this.m_Image.Width : 0) > 0)
            {
                int imageHeight;
                ImageBase image = this.m_Image;
                if (image == null)
                {
                    imageHeight = 0;
                }
                else
                {
                    imageHeight = image.Height;
                }
                if (imageHeight > 0)
                {
                    int displayHeight = this.m_DisplayHeight;
                    if (displayHeight > 0)
                    {
                        int displayWidth = this.m_DisplayWidth;
                        if (displayWidth > 0)
                        {
                            double factorX;
                            double factorY;
                            if (this.m_ZoomActive)
                            {
                                factorX = this.m_Zoom;
                                factorY = this.m_Zoom;
                            }
                            else
                            {
                                double scaleX = ((double) displayWidth) / this.m_Image.Width;
                                double scaleY = ((double) displayHeight) / this.m_Image.Height;
                                switch (this.m_ImageFit)
                                {
                                    // FitNone and any unrecognised mode keep the image at its own
                                    // size.
                                    case ImageFit.FitNone:
                                        scaleX = 1.0;
                                        scaleY = 1.0;
                                        break;

                                    case ImageFit.FitWidth:
                                        scaleY = scaleX;
                                        break;

                                    case ImageFit.FitHeight:
                                        scaleX = scaleY;
                                        break;

                                    // Keeps the smaller ratio so the whole image fits. Display
                                    // 800x600 and image 1600x800 give ratios 0.5 and 0.75, so the
                                    // result is 0.5 on both axes.
                                    case ImageFit.FitMaxDimension:
                                        if (scaleX >= scaleY)
                                        {
                                            scaleX = scaleY;
                                        }
                                        else
                                        {
                                            scaleY = scaleX;
                                        }
                                        break;

                                    // Keeps the larger ratio so the image covers the display. The
                                    // same example gives 0.75 on both axes, and the width
                                    // overflows.
                                    case ImageFit.FitMinDimension:
                                        if (scaleX > scaleY)
                                        {
                                            scaleY = scaleX;
                                        }
                                        else
                                        {
                                            scaleX = scaleY;
                                        }
                                        break;

                                    // Keeps both ratios, stretching the image to the display's
                                    // shape.
                                    case ImageFit.FitFill:
                                        break;

                                    default:
                                        scaleX = 1.0;
                                        scaleY = 1.0;
                                        break;
                                }
                                factorX = scaleX;
                                factorY = scaleY;
                            }
                            return new Double2D(factorX, factorY);
                        }
                    }
                }
            }
            return new Double2D(1.0, 1.0);
        }

        public Int2D PointToDisplay(Int2D imagePoint) => 
            this.PointToDisplay(imagePoint.X, imagePoint.Y);

        /// <summary>
        /// Scale is bitmap size over image size on each axis, or 1 when the image is missing or
        /// empty; Floor(v + 0.5) rounds halves up. Example: an image 1600 wide, a bitmap 800 wide
        /// and offset 200 take imageX 101 to 50.5, which rounds to 51, giving display X 251.
        /// </summary>
        public Int2D PointToDisplay(int imageX, int imageY)
        {
            int imageWidth;
            int imageHeight;
            ImageBase image = this.m_Image;
            if (image == null)
            {
                imageWidth = 0;
            }
            else
            {
                imageWidth = image.Width;
            }
            if (image == null)
            {
                imageHeight = 0;
            }
            else
            {
                imageHeight = image.Height;
            }
            double scaleX = 1.0;
            double scaleY = 1.0;
            if ((imageWidth > 0) && (imageHeight > 0))
            {
                scaleX = ((double) this.m_BitmapWidth) / imageWidth;
                scaleY = ((double) this.m_BitmapHeight) / imageHeight;
            }
            return new Int2D(((int) Math.Floor((imageX * scaleX) + 0.5)) + this.m_BitmapOffsetX, ((int) Math.Floor((imageY * scaleY) + 0.5)) + this.m_BitmapOffsetY);
        }

        public Int2D PointToImage(Int2D displayPoint)
        {
            return this.PointToImage(displayPoint.X, displayPoint.Y);
        }

        /// <summary>
        /// Inverse of PointToDisplay: subtract the centring offset, divide by the scale, then round
        /// halves up. The scale stays 1 unless image and bitmap sizes are all positive, which keeps
        /// the division off a zero scale. Example: display X 250, offset 200 and scale 0.5 give
        /// image X 100.
        /// </summary>
        public Int2D PointToImage(int displayX, int displayY)
        {
            int imageHeight;
            int imageWidth;
            ImageBase image = this.m_Image;
            if (image == null)
            {
                imageWidth = 0;
            }
            else
            {
                imageWidth = image.Width;
            }
            if (image == null)
            {
                imageHeight = 0;
            }
            else
            {
                imageHeight = image.Height;
            }
            double scaleX = 1.0;
            double scaleY = 1.0;
            if ((imageWidth > 0) && (imageHeight > 0))
            {
                int bitmapWidth = this.m_BitmapWidth;
                if (bitmapWidth > 0)
                {
                    int bitmapHeight = this.m_BitmapHeight;
                    if (bitmapHeight > 0)
                    {
                        scaleX = ((double) bitmapWidth) / imageWidth;
                        scaleY = ((double) bitmapHeight) / imageHeight;
                    }
                }
            }
            return new Int2D((int) Math.Floor(((displayX - this.m_BitmapOffsetX) / scaleX) + 0.5), (int) Math.Floor(((displayY - this.m_BitmapOffsetY) / scaleY) + 0.5));
        }

        /// <summary>
        /// Converts the left/top and right/bottom edges separately and takes their difference, so
        /// rectangles that share an edge in the image still share it on the display. Example at
        /// scale 0.5: X 3 with Width 3 gives left round(1.5)=2 and right round(3.0)=3, so the width
        /// is 1.
        /// </summary>
        public System.Windows.Int32Rect RectToDisplay(System.Windows.Int32Rect rectImage)
        {
            int imageHeight;
            int imageWidth;
            ImageBase image = this.m_Image;
            if (image == null)
            {
                imageWidth = 0;
            }
            else
            {
                imageWidth = image.Width;
            }
            if (image == null)
            {
                imageHeight = 0;
            }
            else
            {
                imageHeight = image.Height;
            }
            double scaleX = 1.0;
            double scaleY = 1.0;
            if ((imageWidth > 0) && (imageHeight > 0))
            {
                scaleX = ((double) this.m_BitmapWidth) / imageWidth;
                scaleY = ((double) this.m_BitmapHeight) / imageHeight;
            }
            int left = (int) Math.Floor((rectImage.X * scaleX) + 0.5);
            return new System.Windows.Int32Rect(this.m_BitmapOffsetX + left, this.m_BitmapOffsetY + ((int) Math.Floor((rectImage.Y * scaleY) + 0.5)), ((int) Math.Floor(((rectImage.X + rectImage.Width) * scaleX) + 0.5)) - left, ((int) Math.Floor(((rectImage.Y + rectImage.Height) * scaleY) + 0.5)) - ((int) Math.Floor((rectImage.Y * scaleY) + 0.5)));
        }

        /// <summary>
        /// Uses the same edge-by-edge approach as RectToDisplay in reverse, so the resulting size
        /// is right minus left after rounding, not the rounded width alone.
        /// </summary>
        public System.Windows.Int32Rect RectToImage(System.Windows.Int32Rect rectDisplay)
        {
            int imageHeight;
            int imageWidth;
            ImageBase image = this.m_Image;
            if (image == null)
            {
                imageWidth = 0;
            }
            else
            {
                imageWidth = image.Width;
            }
            if (image == null)
            {
                imageHeight = 0;
            }
            else
            {
                imageHeight = image.Height;
            }
            double scaleX = 1.0;
            double scaleY = 1.0;
            // All four sizes must be positive before the bitmap/image ratio replaces the default
            // scale of 1, so the divisions below never divide by zero.
            if ((imageWidth > 0) && (imageHeight > 0) && (this.m_BitmapWidth > 0) && (this.m_BitmapHeight > 0))
            {
                scaleX = ((double) this.m_BitmapWidth) / imageWidth;
                scaleY = ((double) this.m_BitmapHeight) / imageHeight;
            }
            int left = (int) Math.Floor(((rectDisplay.X - this.m_BitmapOffsetX) / scaleX) + 0.5);
            int top = (int) Math.Floor(((rectDisplay.Y - this.m_BitmapOffsetY) / scaleY) + 0.5);
            int right = (int) Math.Floor((((rectDisplay.X + rectDisplay.Width) - this.m_BitmapOffsetX) / scaleX) + 0.5);
            int bottom = (int) Math.Floor((((rectDisplay.Y + rectDisplay.Height) - this.m_BitmapOffsetY) / scaleY) + 0.5);
            return new System.Windows.Int32Rect(left, top, right - left, bottom - top);
        }

        public Image Image =>
            this.m_Image;

        public ImageFit ImageFit
        {
            get => 
                this.m_ImageFit;
            set
            {
                this.m_ImageFit = value;
            }
        }

        /// <summary>
        /// Setting the display size does not recompute the virtual size or offsets;
        /// UpdateVirtualDisplaySize must be called again afterwards.
        /// </summary>
        public int Width
        {
            get => 
                this.m_DisplayWidth;
            set
            {
                this.m_DisplayWidth = value;
            }
        }

        public int Height
        {
            get => 
                this.m_DisplayHeight;
            set
            {
                this.m_DisplayHeight = value;
            }
        }

        public int VirtualWidth =>
            this.m_VirtualWidth;

        public int VirtualHeight =>
            this.m_VirtualHeight;

        public int MSBitmapOffsetX =>
            this.m_BitmapOffsetX;

        public int MSBitmapOffsetY =>
            this.m_BitmapOffsetY;

        public int MSBitmapPlanes =>
            1;

        /// <summary>
        /// Bit depth of the held image, or 0 when there is none.
        /// </summary>
        public int MSBitmapBitPerPixel
        {
            get
            {
                int bitsPerPixel;
                Image image = this.m_Image;
                if (image == null)
                {
                    bitsPerPixel = 0;
                }
                else
                {
                    bitsPerPixel = image.BitsPerPixel;
                }
                return bitsPerPixel;
            }
        }

        public int MSBitmapHeight =>
            this.m_BitmapHeight;

        public int MSBitmapWidth =>
            this.m_BitmapWidth;

        /// <summary>
        /// Turning zoom on seeds m_Zoom from the currently displayed scale (bitmap over image),
        /// taking the larger axis. With image 1600x1000 and bitmap 800x400 the ratios are 0.5 and
        /// 0.4, so zoom starts at 0.5. With no image it starts at 1. Turning zoom off keeps m_Zoom
        /// as it is.
        /// </summary>
        public bool ZoomActivated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get => 
                this.m_ZoomActive;
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (!value)
                {
                    this.m_ZoomActive = false;
                }
                else
                {
                    int width;
                    int height;
                    this.m_ZoomActive = true;
                    ImageBase image = this.m_Image;
                    if (image == null)
                    {
                        width = 0;
                    }
                    else
                    {
                        width = image.Width;
                    }
                    if (image == null)
                    {
                        height = 0;
                    }
                    else
                    {
                        height = image.Height;
                    }
                    if ((width > 0) && (height > 0))
                    {
                        double scaleX = ((double) this.m_BitmapWidth) / width;
                        double scaleY = ((double) this.m_BitmapHeight) / height;
                        this.m_Zoom = (scaleX <= scaleY) ? scaleY : scaleX;
                    }
                    else
                    {
                        this.m_Zoom = 1.0;
                    }
                }
            }
        }

        /// <summary>
        /// Zero or negative factors are reported through NativeMethods.RaiseError; the assignment
        /// after it runs only if that call returns. Besides this getter, only GetScaleFactors reads
        /// m_Zoom, and only while zoom is active.
        /// </summary>
        public double Zoom
        {
            get => 
                this.m_Zoom;
            set
            {
                if (value <= 0.0)
                {
                    NativeMethods.RaiseError("Invalid zoom factor", value.ToString());
                }
                this.m_Zoom = value;
            }
        }

        /// <summary>
        /// GDI calls that release a device context, and a GDI object such as the bitmap or the
        /// brush.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern unsafe int DeleteDC(HDC__* hdc);

        [DllImport("gdi32.dll")]
        private static extern unsafe int DeleteObject(void* ho);
    }
}
