/*
 * Wraps a native sequence of CameraSettings_t values over _CameraSettings_tSeq, and provides
 * element count and indexed access. swigCMemOwn governs the native sequence. Dispose frees it only
 * when the wrapper owns it, and swigRelease transfers it to the caller.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class CameraSettings_tSeq : _CameraSettings_tSeq {
  private HandleRef swigCPtr;

  internal CameraSettings_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CameraSettings_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The same handoff used by the other wrappers applies here. It throws if the memory is not
  /// owned, and clears the flag so Dispose leaves the native sequence alive. It then returns the
  /// pointer.
  /// </summary>
  internal static HandleRef swigRelease(CameraSettings_tSeq obj) {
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
    // The lock, together with the flag cleared before the delete, keeps the native sequence from
    // being freed twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_CameraSettings_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public CameraSettings_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_tSeq__SWIG_0(), true) {
  }

  public CameraSettings_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies through other's native handle; getCPtr makes a null other a zero handle. Any native
  /// failure is rethrown after construction.
  /// </summary>
  public CameraSettings_tSeq(CameraSettings_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_tSeq__SWIG_2(CameraSettings_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is created with ownership false, so it is not marked as owner of the
  /// element's native memory. The index is passed without a check against Count.
  /// </summary>
  public CameraSettings_t At(uint i) {
    return new CameraSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tSeq_At(swigCPtr, i), false);
  }

}

}
