/*
 * Holds a native loanable collection for TriggerStatus_t and handles only its lifetime. getCPtr
 * maps null to a zero handle for native calls. Dispose runs under a lock, deletes the native
 * object only while swigCMemOwn is set, and always chains to the base. swigRelease throws unless
 * this wrapper owns the memory.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class _TriggerStatus_tSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _TriggerStatus_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api__TriggerStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_TriggerStatus_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_TriggerStatus_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api__TriggerStatus_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }
}
}
