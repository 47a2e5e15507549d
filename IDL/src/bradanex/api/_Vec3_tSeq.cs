/*
 * Holds a native loanable collection for Vec3_t, adding only lifetime management to
 * LoanableCollection. Ownership is set by the constructor's cMemoryOwn flag. Dispose deletes the
 * native object only when that flag is set and zeroes the handle so a second call is harmless.
 * swigRelease transfers ownership and returns the live pointer.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class _Vec3_tSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _Vec3_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api__Vec3_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_Vec3_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_Vec3_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api__Vec3_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }
}
}
