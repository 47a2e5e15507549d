/*
 * Wraps a native sequence of CommonInstrumentData_t, using the same handle and ownership pattern
 * as the pub/sub type: swigCPtr holds the native pointer, swigCMemOwn decides whether Dispose
 * deletes it, and swigRelease hands it off. The constructors create an empty sequence, one sized
 * by max, or a copy of another sequence. Count and At hide the base versions and read the native
 * sequence directly.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.NaviScanOutput {
public class CommonInstrumentData_tSeq : _CommonInstrumentData_tSeq {
  private HandleRef swigCPtr;

  internal CommonInstrumentData_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CommonInstrumentData_tSeq obj) {
    return (!System.Object.ReferenceEquals(obj, null)) ? obj.swigCPtr : new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef swigRelease(CommonInstrumentData_tSeq obj) {
    if (!System.Object.ReferenceEquals(obj, null)) {
      if (!obj.swigCMemOwn)
        throw new System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership first makes Dispose zero the handle without deleting, so the returned
      // pointer stays valid.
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
          // Reset before the delete so a second Dispose cannot free the sequence twice.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public CommonInstrumentData_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed as a signed int to the native constructor.
  /// </summary>
  public CommonInstrumentData_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// getCPtr turns a null other into a zero handle, and any error the native copy reports is
  /// rethrown right after construction.
  /// </summary>
  public CommonInstrumentData_tSeq(CommonInstrumentData_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_2(CommonInstrumentData_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public new uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is created with ownership false, so disposing it never deletes the native
  /// element; the sequence still governs that memory.
  /// </summary>
  public new CommonInstrumentData_t At(uint i) {
    return new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_At(swigCPtr, i), false);
  }

}

}
