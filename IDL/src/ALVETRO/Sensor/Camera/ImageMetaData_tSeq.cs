/*
 * Managed sequence of image metadata samples backed by a native sequence, adding construction,
 * Count and indexed At on top of the loanable collection base. Every public constructor takes
 * ownership of the new native sequence. Dispose deletes that sequence under a lock before handing
 * on to _ImageMetaData_tSeq.
 */
namespace IDL.ALVETRO.Sensor.Camera {

using System;
using System.Runtime.InteropServices;

public class ImageMetaData_tSeq : _ImageMetaData_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// Two pointers are kept: the base receives the upcast form, while swigCPtr keeps the derived
  /// form that Count and At use.
  /// </summary>
  internal ImageMetaData_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImageMetaData_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ImageMetaData_tSeq obj) {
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

  protected override void Dispose(bool disposing) {
    lock (this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera_ImageMetaData_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ImageMetaData_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_0(), true) {
  }

  public ImageMetaData_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is passed as a zero handle. Any exception the native copy left pending is thrown
  /// before the new wrapper is returned.
  /// </summary>
  public ImageMetaData_tSeq(ImageMetaData_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_2(ImageMetaData_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tSeq_Count(swigCPtr);
    return ret;
  }

  public ImageMetaData_t At(uint i) {
    // The element wrapper is built with cMemoryOwn false, so disposing it never deletes the native
    // element. The index i is passed on without a check here.
    ImageMetaData_t ret = new ImageMetaData_t(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tSeq_At(swigCPtr, i), false);
    return ret;
  }
}
}
