/*
 * Wraps a native sequence of SidescanDTM_t elements behind a managed handle and forwards
 * construction, counting and indexed access to csharp_fastdds_idlPINVOKE. Public constructors
 * create an owned native sequence, and Dispose deletes only what is owned. swigRelease passes
 * ownership out and leaves the wrapper empty.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class SidescanDTM_tSeq : _SidescanDTM_tSeq {
  /// <summary>
  /// Stores the pointer for this derived type, kept apart from the upcast address held by the base
  /// class.
  /// </summary>
  private HandleRef swigCPtr;

  internal SidescanDTM_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SidescanDTM_tSeq obj) {
    // Maps null to a zero handle so callers can pass a missing sequence to native code.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanDTM_tSeq obj) {
    if (obj != null) {
      // Ownership can be released only once; a second call, or a call on a borrowed wrapper,
      // throws.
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
      // After the first Dispose the handle is zero, so later calls only reach base.Dispose.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanDTM_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SidescanDTM_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed straight to the native constructor as an int.
  /// </summary>
  public SidescanDTM_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_1(max), true) {
  }

  public SidescanDTM_tSeq(SidescanDTM_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_2(SidescanDTM_tSeq.getCPtr(other)), true) {
    // Copying from a null other passes a zero handle; any native error is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tSeq_Count(swigCPtr);
  }

  public SidescanDTM_t At(uint i) {
    // Returns a non-owning element wrapper, so disposing it leaves the native element untouched.
    return new SidescanDTM_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tSeq_At(swigCPtr, i), false);
  }

}

}
