/*
 * Wraps a native sequence whose elements are NaviScanTimestamp_t. Its constructors produce an
 * owned native sequence, either default, from a max count, or as a copy of another wrapper's
 * sequence. Count and At query that sequence through the stored handle. Ownership is released by
 * Dispose or transferred by swigRelease, as for the other wrappers.
 */
namespace IDL.ALVETRO.Core {

using System;
using System.Runtime.InteropServices;

public class NaviScanTimestamp_tSeq : _NaviScanTimestamp_tSeq {
  private HandleRef swigCPtr;

  internal NaviScanTimestamp_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NaviScanTimestamp_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(NaviScanTimestamp_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_NaviScanTimestamp_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public NaviScanTimestamp_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed unchanged as an int to the native constructor, and the new sequence is owned by
  /// this wrapper.
  /// </summary>
  public NaviScanTimestamp_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is sent as a zero handle. If the native copy records a pending exception, it is
  /// thrown here, so a failed copy never yields a usable wrapper.
  /// </summary>
  public NaviScanTimestamp_tSeq(NaviScanTimestamp_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_2(NaviScanTimestamp_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_tSeq_Count(swigCPtr);
    return ret;
  }

  public NaviScanTimestamp_t At(uint i) {
      // Elements are wrapped with ownership off, so the sequence keeps the element memory and
      // disposing the element wrapper frees nothing. No range check on i happens on this side.
      return new NaviScanTimestamp_t(csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_tSeq_At(swigCPtr, i), false);
  }

}

}
