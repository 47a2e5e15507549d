/*
 * Wraps a native sequence of AutoExposureSettings_t samples, following the same ownership rule as
 * the type wrappers: the held pointer is deleted on Dispose only if this wrapper owns it. Count
 * and At read from the native sequence, and At hands back borrowed element views rather than
 * copies.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class AutoExposureSettings_tSeq : _AutoExposureSettings_tSeq {
  private HandleRef swigCPtr;

  internal AutoExposureSettings_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AutoExposureSettings_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(AutoExposureSettings_tSeq obj) {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_AutoExposureSettings_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public AutoExposureSettings_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoExposureSettings_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// Creates a native sequence from max and owns it.
  /// </summary>
  public AutoExposureSettings_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoExposureSettings_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Builds a native copy of other; a null other becomes a zero pointer, and a native error is
  /// rethrown once construction ends.
  /// </summary>
  public AutoExposureSettings_tSeq(AutoExposureSettings_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoExposureSettings_tSeq__SWIG_2(AutoExposureSettings_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tSeq_Count(swigCPtr);
  }

  public AutoExposureSettings_t At(uint i) {
    // The false flag means the element wrapper never deletes its memory, which belongs to the
    // sequence, so keep the sequence alive while using it; i goes through without a managed bounds
    // check.
    return new AutoExposureSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tSeq_At(swigCPtr, i), false);
  }

}

}
