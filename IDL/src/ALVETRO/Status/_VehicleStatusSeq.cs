/*
 * Lifetime wrapper for the native _VehicleStatusSeq, used as the base of VehicleStatusSeq. On a
 * VehicleStatusSeq, Dispose first deletes through the derived class's function and clears the
 * shared swigCMemOwn flag. This class's Dispose then sees the flag false and only zeroes its own
 * pointer before calling LoanableCollection.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class _VehicleStatusSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _VehicleStatusSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status__VehicleStatusSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_VehicleStatusSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  internal static HandleRef swigRelease(_VehicleStatusSeq obj) {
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
          // Reached only when this class is the owning type, that is, a plain _VehicleStatusSeq
          // instance; for a VehicleStatusSeq the flag is already false by this point.
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status__VehicleStatusSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
