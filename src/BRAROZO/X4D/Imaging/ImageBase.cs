/*
 * Defines an abstract image type and three helpers that work alongside it. The image's concrete
 * members only route to its abstract ones: the Read overloads go to ReadFromBuffer or
 * ReadFromFile, the Resolution setter goes to OverwriteImageResolution, and the array getters copy
 * out of buffers that the subclass produces. PreserveResolution records an image's X and Y
 * resolution when it is created and writes them back when it is disposed. ColorDropoutParams and
 * BinarizationParams hold settings, load their defaults through Reset in the constructor, and
 * raise PropertyChanged only when a value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using BRAROZO.X4D.Base;
namespace BRAROZO.X4D.Imaging{
public abstract class ImageBase : IDisposable{
public abstract void Create(int width, int height);
public virtual void Create(Int2D size) { Create(size.X, size.Y); }
public abstract void Reset();
/// <summary>
/// The null test comes first and short-circuits, so IsEmpty is never read on a null reference; null
/// and empty images are treated alike.
/// </summary>
[return:MarshalAs(UnmanagedType.U1)] public static bool IsNullOrEmpty(ImageBase obj){ return (obj == null || obj.IsEmpty);}
public abstract bool IsEmpty {[return:MarshalAs(UnmanagedType.U1)] get; }
/// <summary>
/// Clears the image through the subclass's Reset.
/// </summary>
public void EmptyOImage() { Reset(); }
public abstract ImageType ImageType { get; }
/// <summary>
/// The three type checks compare against a single ImageType value, so at most one of them can be
/// true for an image.
/// </summary>
public bool IsBinary {[return:MarshalAs(UnmanagedType.U1)] get { return (ImageType == ImageType.ImageBin); } }
public bool IsGreyscale {[return:MarshalAs(UnmanagedType.U1)] get { return (ImageType == ImageType.ImageGrey); } }
public bool IsColor {[return:MarshalAs(UnmanagedType.U1)] get { return (ImageType == ImageType.ImageColor); } }
public abstract int BitsPerPixel { get; }
public abstract int Width { get; }
public abstract int Height { get; }
/// <summary>
/// A new Int2D is built from Width and Height on every read.
/// </summary>
public Int2D Size{get{return new Int2D(Width,Height);}}
public abstract void OverwriteImageResolution(double xResolution, double yResolution);
public abstract double XResolution { get; set; }
public abstract double YResolution { get; set; }
/// <summary>
/// The getter reads the two abstract resolution properties, but the setter sets both values at once
/// through OverwriteImageResolution rather than through the XResolution and YResolution setters.
/// </summary>
public Double2D Resolution { get { return new Double2D(XResolution, YResolution); } set { OverwriteImageResolution(value.X, value.Y); } }
public void Read(CharBuffer buffer) { ReadFromBuffer(buffer); }
public void Read(byte[] buffer) { ReadFromBuffer(buffer); }
/// <summary>
/// A path is passed to the one-argument ReadFromFile, which takes no explicit FileFormat.
/// </summary>
public void Read(string filePath) { ReadFromFile(filePath); }
public abstract PixelArrayFormat DefaultPixelArrayFormat { get; }
public abstract PixelArrayFormat PixelFormat { get; }
public abstract nint MSBitmapV4Info { get; }
public abstract nint HImage { get;set; }
public abstract int Stride { get; }
public abstract nint BackBuffer {get;}
public abstract void SetPixelArray(PixelArrayFormat format, byte[] pixelArray, int width, int height, double resolutionX, double resolutionY);
public abstract void SetPixelBuffer(PixelArrayFormat format, CharBuffer pixelArray, int width, int height, double resolutionX, double resolutionY);
public abstract byte[] GetPixelArray(PixelArrayFormat format);
public abstract CharBuffer GetPixelBuffer(PixelArrayFormat format);
/// <summary>
/// The subclass supplies the bitmap buffer, its bytes are copied into a managed array, and the
/// using block disposes the buffer even if the copy throws, so only the returned array outlives the
/// call.
/// </summary>
public byte[] GetMSBitmapArray(){ using(CharBuffer buffer=GetMSBitmapBuffer()) return buffer.CopyArray();}
public abstract void ReadFromFile(string filePath, FileFormat fileFormat);
public abstract void ReadFromFile(string filePath);
public abstract void WriteToFile(string filePath);
public abstract void WriteToTiffFile(string filePath, TiffParams tiffPar);
public abstract void WriteToTiffFile(string filePath);
public abstract ImageBase Copy();
public abstract ImageBase CopyRect(Int32Rect rect);
public abstract void ReadFromBuffer(byte[] buffer);
public abstract void ReadFromBuffer(CharBuffer buffer);
public abstract CharBuffer WriteToTiffBuffer(TiffParams tiffPar);
public abstract byte[] WriteToTiffArray(TiffParams tiffPar);
public abstract CharBuffer GetMSBitmapBuffer();
public abstract void WriteToJpegFile(string filePath, JpegParams jpegPar);
/// <summary>
/// Works like GetMSBitmapArray: encodes through WriteToJpegBuffer, copies the bytes out, then
/// disposes the buffer.
/// </summary>
public byte[] WriteToJpegArray(JpegParams jpegPar){using(CharBuffer buffer = WriteToJpegBuffer(jpegPar)) return buffer.CopyArray();}
public abstract CharBuffer WriteToJpegBuffer(JpegParams JpegParams);
public abstract void FillWhite();
public abstract void FillBlack();
public abstract void FillRectWhite(Int32Rect rect);
public abstract void FillRectBlack(Int32Rect rect);
/// <summary>
/// Scales both axes by the same factor with HighQualitySharp interpolation.
/// </summary>
public ImageBase GetScaledImage(double scale) { return GetScaledImage(scale, scale, InterpolationMode.HighQualitySharp); }
/// <summary>
/// Only ScaleDilate selects NearestNeighbor and every other ScaleType selects Fant; for example,
/// (2, 2, ScaleDilate) forwards (2, 2, NearestNeighbor).
/// </summary>
public ImageBase GetScaledImage(double scaleX, double scaleY, ScaleType scaleType) { InterpolationMode quality=(scaleType== ScaleType.ScaleDilate)?InterpolationMode.NearestNeighbor: InterpolationMode.Fant ; return GetScaledImage(scaleX,scaleY,quality);}
public abstract ImageBase GetScaledImage(double scaleX, double scaleY, InterpolationMode quality);
public abstract ImageBase GetRotatedImage(double degreesCCW, ImageRotationParams @params);
#region IDisposable Members
/// <summary>
/// The base override does nothing; a subclass that holds resources overrides it and receives true
/// when called from Dispose().
/// </summary>
protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing) { }
public void Dispose() {Dispose(true);System.GC.SuppressFinalize(this);}
#endregion
}
/// <summary>
/// Meant for a using block, so that an image gets its resolution back after code inside the block
/// changes it.
/// </summary>
public class PreserveResolution : IDisposable{
ImageBase m_Image;
double m_x;
double m_y;
/// <summary>
/// Both resolution values are read at once, so a null image throws here rather than at disposal.
/// </summary>
public PreserveResolution(ImageBase image) { m_Image = image; m_x = image.XResolution; m_y = image.YResolution; }
#region IDisposable Members
[HandleProcessCorruptedStateExceptions]
protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing) { RestoreResolution(); }
/// <summary>
/// Values are written back only if at least one recorded value is nonzero. For example, if 300/300
/// was recorded and the image was later set to 150/150, disposing restores 300/300; if 0/0 was
/// recorded, nothing is written and any later resolution remains. Restoring goes through the two
/// individual setters, not OverwriteImageResolution.
/// </summary>
void RestoreResolution() { if (m_x != 0 || m_y != 0) { m_Image.XResolution = m_x; m_Image.YResolution = m_y; } }
public void Dispose() { Dispose(true); System.GC.SuppressFinalize(this); }
#endregion
}
public class ColorDropoutParams : System.ComponentModel.INotifyPropertyChanged{
#region Constructor
public ColorDropoutParams(){Reset();}
#endregion
/// <summary>
/// Every value is assigned through its property setter, so each value that differs from its default
/// raises PropertyChanged; in the constructor no handler is attached yet.
/// </summary>
public void Reset() { IsEnabled = DefaultIsEnabled; Hue = DefaultHue;HueTolerance = DefaultHueTolerance; MinSaturation = DefaultMinSaturation; MinBrightness = DefaultMinBrightness; Smooth = DefaultSmooth; }
#region Implementation
/// <summary>
/// Each setter compares the new value with the stored one and notifies only on a difference; for
/// the double properties a NaN never compares equal, so assigning NaN raises the event every time.
/// </summary>
public bool IsEnabled { [return:MarshalAs( UnmanagedType.U1)] get{return m_Enabled;} [param:MarshalAs(UnmanagedType.U1)] set{if(value!=m_Enabled){m_Enabled=value;NotifyPropertyChanged("IsEnabled");}} }
public double Hue { get{return m_Hue;} set{if(value!=m_Hue){m_Hue=value;NotifyPropertyChanged("Hue");}} }
public double HueTolerance {get{return m_HueTolerance;}set{if(value!=m_HueTolerance){m_HueTolerance=value;NotifyPropertyChanged("HueTolerance");}}     }
public double MinSaturation {get{return m_MinSaturation;}set{if(value!=m_MinSaturation){m_MinSaturation=value;NotifyPropertyChanged("MinSaturation");}}}
public double MinBrightness { get{return m_MinBrightness;} set{if(value!=m_MinBrightness){m_MinBrightness=value;NotifyPropertyChanged("MinBrightness");}} }
public double Smooth { get{return m_Smooth;} set{if(value!=m_Smooth){m_Smooth=value;NotifyPropertyChanged("Smooth");}} }
#endregion
#region Defaults
/// <summary>
/// These are the standard hue angles in degrees on the 0–360 color wheel: red 0, yellow 60, green
/// 120, blue 240.
/// </summary>
public static double HueRed { get { return (0); } }
public static double HueGreen { get { return (120); } }
public static double HueBlue { get { return (240); } }
public static double HueYellow { get { return (60); } }
public static bool DefaultIsEnabled { [return:MarshalAs(UnmanagedType.U1)] get { return (false); } }
public static double DefaultHue { get { return (0); } }
public static double DefaultHueTolerance { get { return (0.3); } }
public static double DefaultMinSaturation { get { return (0.2); } }
public static double DefaultMinBrightness { get { return (0.35); } }
public static double DefaultSmooth { get { return (0); } }
#endregion
#region Members
private PropertyChangedEventHandler PropertyChanged_event;
/// <summary>
/// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe calls
/// cannot lose a handler when the delegate is combined or removed.
/// </summary>
public virtual event PropertyChangedEventHandler PropertyChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{PropertyChanged_event=(PropertyChangedEventHandler)Delegate.Combine(PropertyChanged_event,value);}[MethodImpl(MethodImplOptions.Synchronized)]remove{PropertyChanged_event=(PropertyChangedEventHandler)Delegate.Remove(PropertyChanged_event,value);}}
/// <summary>
/// Public, so callers can raise the event with any property name, including names this class does
/// not declare.
/// </summary>
public void NotifyPropertyChanged(String info) { raise_PropertyChanged(this, new PropertyChangedEventArgs(info)); }
/// <summary>
/// The delegate is copied to a local first, so a handler removed between the null check and the
/// call cannot cause a null invocation.
/// </summary>
protected virtual void raise_PropertyChanged(object sender,PropertyChangedEventArgs e){PropertyChangedEventHandler handler=PropertyChanged_event;if(handler!=null){handler.Invoke(sender,e);}}
private bool m_Enabled;
private double m_Hue;
private double m_HueTolerance;
private double m_MinSaturation;
private double m_MinBrightness;
private double m_Smooth;
#endregion
}
public class BinarizationParams : System.ComponentModel.INotifyPropertyChanged{
#region Constructor
public BinarizationParams() { Reset(); }
#endregion
/// <summary>
/// WindowWidth, RelThreshold, WhiteValue and BlackValue go through their setters and raise
/// PropertyChanged when they change. FixedThreshold, DeleteSingleBits and Method are written
/// straight to their fields, so resetting them raises no event.
/// </summary>
public void Reset() { WindowWidth = DefaultWindowWidth; RelThreshold = DefaultRelThreshold; m_FixedThreshold = DefaultFixedThreshold;WhiteValue = DefaultWhiteValue; BlackValue = DefaultBlackValue; m_DeleteSingleBits = DefaultDeleteSingleBits; m_Method = DefaultBinarizationMethod; }
#region Implementation
/// <summary>
/// Every setter here uses the same pattern: compare with the field, then store and notify only when
/// the value differs.
/// </summary>
public int WindowWidth {get{return m_WindowWidth;}set{if(value!=m_WindowWidth){m_WindowWidth=value;NotifyPropertyChanged("WindowWidth");}}}
public double RelThreshold{get{return m_RelThreshold;}set{if(value!=m_RelThreshold){m_RelThreshold=value;NotifyPropertyChanged("RelThreshold");}}}
public int WhiteValue{get{return m_WhiteValue;}set{if(value!=m_WhiteValue){m_WhiteValue=value;NotifyPropertyChanged("WhiteValue");}}}
public int BlackValue{get{return m_BlackValue;}set{if(value!=m_BlackValue){m_BlackValue=value;NotifyPropertyChanged("BlackValue");}}}
public bool DeleteSingleBits { [return:MarshalAs(UnmanagedType.U1)] get{return m_DeleteSingleBits;} [param:MarshalAs(UnmanagedType.U1)] set{if(value!=m_DeleteSingleBits){m_DeleteSingleBits=value;NotifyPropertyChanged("DeleteSingleBits");}} }
public BinarizationParams.BinarizationMethod Method {get{return m_Method;}set{if(value!=m_Method){m_Method=value;NotifyPropertyChanged("Method");}}     }
public int FixedThreshold {get{return m_FixedThreshold;}set{if(value!=m_FixedThreshold){m_FixedThreshold=value;NotifyPropertyChanged("FixedThreshold");}}}
#endregion
#region Defaults
/// <summary>
/// Reset reads these static defaults; each getter returns a constant.
/// </summary>
public static int DefaultWindowWidth { get { return (40); } }
public static double DefaultRelThreshold { get { return (0.93); } }
public static int DefaultFixedThreshold { get { return (160); } }
public static int DefaultWhiteValue { get { return (230); } }
public static int DefaultBlackValue { get { return (30); } }
public static bool DefaultDeleteSingleBits { [return:MarshalAs(UnmanagedType.U1)] get { return (true); } }
/// <summary>
/// Fixed is also the enum's zero value, but Reset assigns it explicitly all the same.
/// </summary>
public static BinarizationParams.BinarizationMethod DefaultBinarizationMethod { get { return (BinarizationMethod.Fixed); } }
#endregion
#region Members
private PropertyChangedEventHandler PropertyChanged_event;
public virtual event PropertyChangedEventHandler PropertyChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{PropertyChanged_event=(PropertyChangedEventHandler)Delegate.Combine(PropertyChanged_event,value);}[MethodImpl(MethodImplOptions.Synchronized)]remove{PropertyChanged_event=(PropertyChangedEventHandler)Delegate.Remove(PropertyChanged_event,value);}}
public void NotifyPropertyChanged(String info) { raise_PropertyChanged(this, new PropertyChangedEventArgs(info)); }
protected virtual void raise_PropertyChanged(object sender,PropertyChangedEventArgs e){PropertyChangedEventHandler handler=PropertyChanged_event;if(handler!=null){handler.Invoke(sender,e);}}
private int m_WindowWidth;
private double m_RelThreshold;
private int m_FixedThreshold;
private int m_WhiteValue;
private int m_BlackValue;
private bool m_DeleteSingleBits;
private BinarizationParams.BinarizationMethod m_Method;
#endregion
/// <summary>
/// The members carry the implicit values Fixed = 0, Dynamic = 1 and Otsu = 2.
/// </summary>
public enum BinarizationMethod { Fixed,Dynamic,Otsu }
}
}
