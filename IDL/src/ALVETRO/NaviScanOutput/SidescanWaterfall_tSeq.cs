/*
 * Wraps a native sequence of SidescanWaterfall_t samples, exposing its element count and indexed
 * access. Each public constructor creates a native sequence that this wrapper owns: an empty one,
 * one built from a max value, or a copy of another sequence. Dispose deletes the native sequence
 * only while swigCMemOwn is set, and swigRelease clears the flag to hand the sequence elsewhere.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class SidescanWaterfall_tSeq : _SidescanWaterfall_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer, and this class keeps the original one for its own native
  /// calls.
  /// </summary>
  internal SidescanWaterfall_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SidescanWaterfall_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanWaterfall_tSeq obj) {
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
      // Zeroing the handle below makes repeated Dispose calls free the native sequence at most
      // once.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SidescanWaterfall_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_0(), true) {
  }

  public SidescanWaterfall_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other reaches native code as a zero handle. A failure during the copy is rethrown right
  /// after the wrapper is built.
  /// </summary>
  public SidescanWaterfall_tSeq(SidescanWaterfall_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_2(SidescanWaterfall_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_Count(swigCPtr);
  }

  public SidescanWaterfall_t At(uint i) {
    // Passing false makes the element wrapper non-owning, so disposing it does not delete the
    // element held by the sequence.
    return new SidescanWaterfall_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_At(swigCPtr, i), false);
  }

}

}
