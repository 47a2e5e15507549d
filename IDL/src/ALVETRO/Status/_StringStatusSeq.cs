/*
 * Holds and releases a native _StringStatusSeq, a LoanableCollection with no operations of its own
 * beyond lifetime handling. Dispose deletes the native object only when the inherited swigCMemOwn
 * flag is set and then defers to the base. swigRelease hands the pointer out without deleting it.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class _StringStatusSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _StringStatusSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status__StringStatusSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_StringStatusSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  /// <summary>
  /// Clears ownership before Dispose, so the returned handle still points at a live native object;
  /// it throws if the wrapper never owned it.
  /// </summary>
  internal static HandleRef swigRelease(_StringStatusSeq obj) {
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
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status__StringStatusSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
