/*
 * Wraps a native sequence of WedgeV2_t samples with a count and indexed element access. The public
 * constructors create the native sequence empty, from a max value, or as a copy of another
 * sequence, and the wrapper owns the result. Dispose frees the sequence only while swigCMemOwn is
 * set, and swigRelease clears the flag to pass ownership on.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class WedgeV2_tSeq : _WedgeV2_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the upcast pointer, and swigCPtr keeps the original.
  /// </summary>
  internal WedgeV2_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WedgeV2_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WedgeV2_tSeq obj) {
    if (obj != null) {
      // Only an owning wrapper may release its sequence; otherwise an exception is thrown.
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
      // After the first Dispose the handle is zero, so later calls never delete again.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_WedgeV2_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public WedgeV2_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_0(), true) {
  }

  public WedgeV2_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is sent as a zero handle, and a native copy failure is rethrown once construction
  /// finishes.
  /// </summary>
  public WedgeV2_tSeq(WedgeV2_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_2(WedgeV2_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tSeq_Count(swigCPtr);
  }

  public WedgeV2_t At(uint i) {
    // The element wrapper is created with false, so it does not own the element and disposing it
    // leaves the sequence unchanged.
    return new WedgeV2_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tSeq_At(swigCPtr, i), false);
  }

}

}
