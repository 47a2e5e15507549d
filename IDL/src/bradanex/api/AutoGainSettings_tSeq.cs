/*
 * Wraps a native sequence of AutoGainSettings_t. The wrapper deletes the sequence on Dispose only
 * when it owns it, while elements returned by At are borrowed views that never free their memory.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class AutoGainSettings_tSeq : _AutoGainSettings_tSeq {
  private HandleRef swigCPtr;

  internal AutoGainSettings_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AutoGainSettings_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(AutoGainSettings_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_AutoGainSettings_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public AutoGainSettings_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoGainSettings_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// Owned native sequence created from the max argument.
  /// </summary>
  public AutoGainSettings_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoGainSettings_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copy-constructs natively from other, with null passed as a zero pointer; a pending native
  /// exception is thrown after the object is built.
  /// </summary>
  public AutoGainSettings_tSeq(AutoGainSettings_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoGainSettings_tSeq__SWIG_2(AutoGainSettings_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// Element wrappers are created with ownership false, so they depend on this sequence staying
  /// alive; the index is not range-checked here.
  /// </summary>
  public AutoGainSettings_t At(uint i) {
    return new AutoGainSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tSeq_At(swigCPtr, i), false);
  }

}

}
