/*
 * Wraps a native sequence of encoded images behind a managed handle, with creation, copying,
 * element count and indexed access all forwarded through P/Invoke calls. The native pointer is
 * kept here while an upcast copy goes to the base class; Dispose frees the native sequence only
 * when this wrapper owns it, and swigRelease hands that ownership to a caller.
 */
namespace IDL.ALVETRO.Sensor.Camera {

using System;
using System.Runtime.InteropServices;

public class EncodedImageSeq : _EncodedImageSeq {
  private HandleRef swigCPtr;

  internal EncodedImageSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_EncodedImageSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncodedImageSeq obj) {
    return (obj == null) ? new HandleRef (null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Clearing ownership before Dispose keeps the native sequence alive, so the returned handle
  /// stays usable by whoever takes it; a null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(EncodedImageSeq obj) {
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
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera_EncodedImageSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public EncodedImageSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_0(), true) {
  }

  public EncodedImageSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_1(max), true) {
  }

  public EncodedImageSeq(EncodedImageSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_2(EncodedImageSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_EncodedImageSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is built with ownership set to false, so the sequence, not the returned
  /// object, is treated as owner of that element.
  /// </summary>
  public EncodedImage At(uint i) {
    return new EncodedImage(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_EncodedImageSeq_At(swigCPtr, i), false);
  }

}

}
