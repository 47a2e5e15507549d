/*
 * Holds the native handle for the FastDDS.LoanableCollection layer that ETestStringSeq extends,
 * under the same rules: getCPtr turns null into a zero handle, swigRelease gives ownership away,
 * and Dispose deletes only while ownership is held.
 */
namespace IDL.NorviNex.ETest {
using System;
using System.Runtime.InteropServices;

public class _ETestStringSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _ETestStringSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_ETest__ETestStringSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_ETestStringSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_ETestStringSeq obj) {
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
      // If ETestStringSeq already cleared the shared flag, this pass just zeroes the handle before
      // calling the base.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_ETest__ETestStringSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}

}
