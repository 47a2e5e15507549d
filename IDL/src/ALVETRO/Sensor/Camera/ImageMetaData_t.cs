/*
 * Exposes a native image metadata record to managed code as a disposable object that also serves
 * as FastDDS.IRTPSData, with its raw pointer available through GetHandle. Each field is a pair of
 * overloaded methods, a setter taking a value and a getter returning it, and the enum fields cross
 * the native boundary as int casts. Native memory is freed by Dispose or, failing that, by the
 * finalizer, and only when swigCMemOwn is set.
 */
namespace IDL.ALVETRO.Sensor.Camera {

using System;
using System.Runtime.InteropServices;

public class ImageMetaData_t : global::System.IDisposable, FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ImageMetaData_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImageMetaData_t obj) {
    return (obj == null) ? new HandleRef (null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ImageMetaData_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Runs only if Dispose was never called, since Dispose suppresses finalization.
  /// </summary>
  ~ImageMetaData_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Zeroing the handle makes repeated calls do nothing; a non-owning wrapper only forgets its
  /// pointer and leaves the native record in place.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera_ImageMetaData_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// After Dispose this returns IntPtr.Zero.
  /// </summary>
  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public ImageMetaData_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The native copy reports failures as a pending exception, which is rethrown here once the new
  /// wrapper has been constructed.
  /// </summary>
  public ImageMetaData_t(ImageMetaData_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_1(ImageMetaData_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void frame_id(int _frame_id) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_0(swigCPtr, _frame_id);
  }

  public int frame_id() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_1(swigCPtr);
  }

  public void encoding_format(ImageEncodingType_e _encoding_format) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_0(swigCPtr, (int)_encoding_format);
  }

  public ImageEncodingType_e encoding_format() {
    return (ImageEncodingType_e)csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_1(swigCPtr);
  }

  public void pixel_format(PixelFormat_e _pixel_format) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_0(swigCPtr, (int)_pixel_format);
  }

  public PixelFormat_e pixel_format() {
    return (PixelFormat_e)csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_1(swigCPtr);
  }
}

}
