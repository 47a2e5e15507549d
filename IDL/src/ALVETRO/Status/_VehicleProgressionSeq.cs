/*
 * Wraps the native _VehicleProgressionSeq as a LoanableCollection and manages only its lifetime.
 * The pointer in swigCPtr is deleted in Dispose when swigCMemOwn is set. swigRelease clears the
 * flag first so that Dispose leaves the object alive for whoever takes the returned handle.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class _VehicleProgressionSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _VehicleProgressionSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status__VehicleProgressionSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_VehicleProgressionSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  /// <summary>
  /// Null yields a zero handle. A wrapper that does not own its memory makes this throw instead of
  /// handing out a pointer it could not release.
  /// </summary>
  internal static HandleRef swigRelease(_VehicleProgressionSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status__VehicleProgressionSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
