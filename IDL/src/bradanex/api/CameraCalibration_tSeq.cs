/*
 * Wraps a native sequence of CameraCalibration_t values on top of _CameraCalibration_tSeq, and
 * exposes its element count and indexed access to managed code. swigCMemOwn controls ownership of
 * the native sequence. Dispose deletes the sequence only when this wrapper owns it, and
 * swigRelease passes it to the caller.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class CameraCalibration_tSeq : _CameraCalibration_tSeq {
  private HandleRef swigCPtr;

  internal CameraCalibration_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CameraCalibration_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Works as the ownership handoff does in the other wrappers. It throws unless the wrapper owns
  /// the memory, and clears the flag so Dispose skips the delete. It then returns the live pointer.
  /// </summary>
  internal static HandleRef swigRelease(CameraCalibration_tSeq obj) {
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

  protected override void Dispose(bool disposing)
  {
    // The lock and the flag cleared before the delete keep the native sequence from being freed
    // twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_CameraCalibration_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public CameraCalibration_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraCalibration_tSeq__SWIG_0(), true) {
  }

  public CameraCalibration_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraCalibration_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies from other through its native handle; getCPtr turns a null other into a zero handle. A
  /// native failure is rethrown once construction returns.
  /// </summary>
  public CameraCalibration_tSeq(CameraCalibration_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraCalibration_tSeq__SWIG_2(CameraCalibration_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tSeq_Count(swigCPtr);
  }

  public CameraCalibration_t At(uint i) {
    // The element wrapper gets ownership false, so it is not marked as owner of the element's
    // native memory. The index is not checked against Count here.
    return new CameraCalibration_t(csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tSeq_At(swigCPtr, i), false);
  }

}

}
