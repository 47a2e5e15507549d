/*
 * Wraps a native sequence of Scan_t elements in a managed object, and passes construction,
 * counting and element access to native entry points in csharp_fastdds_idlPINVOKE. The public
 * constructors own the native sequence, so Dispose deletes it. swigRelease hands that ownership to
 * a caller, after which Dispose only clears the handle.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class Scan_tSeq : _Scan_tSeq {
  /// <summary>
  /// Holds the pointer for this derived type, while the base class gets the upcast address;
  /// HandleRef keeps this wrapper alive during native calls.
  /// </summary>
  private HandleRef swigCPtr;

  internal Scan_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Scan_tSeq obj) {
    // A null wrapper becomes a zero handle, so native code gets a null pointer instead of a
    // managed NullReferenceException being thrown.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Scan_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership before Dispose makes Dispose skip the native delete, so the returned
      // pointer stays valid for the new owner.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      // Zeroing the handle means a second Dispose, or a Dispose after swigRelease, deletes
      // nothing; base.Dispose still runs every time.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Scan_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Scan_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_0(), true) {
  }

  public Scan_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_1(max), true) {
  }

  public Scan_tSeq(Scan_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_2(Scan_tSeq.getCPtr(other)), true) {
    // Rethrows an error the native copy recorded, so a failed copy doesn't pass silently.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tSeq_Count(swigCPtr);
  }

  public Scan_t At(uint i) {
    // The element wrapper is built with ownership false, so disposing it never frees native
    // memory.
    return new Scan_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tSeq_At(swigCPtr, i), false);
  }

}

}
