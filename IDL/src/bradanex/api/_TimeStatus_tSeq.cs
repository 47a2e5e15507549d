/*
 * Holds a native loanable collection for TimeStatus_t, adding only lifetime handling to the
 * LoanableCollection base. Dispose deletes the native object only while swigCMemOwn is set, then
 * zeroes the handle so a repeated call does nothing. swigRelease throws when nothing is owned, and
 * otherwise gives up ownership and returns the live handle.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class _TimeStatus_tSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _TimeStatus_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api__TimeStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_TimeStatus_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_TimeStatus_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api__TimeStatus_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }
}
}
