/*
 * Owns the native _VehicleAlarmSeq behind a LoanableCollection. The class adds only pointer
 * bookkeeping: getCPtr maps null to zero, swigRelease transfers ownership, and Dispose deletes
 * under a lock only while swigCMemOwn is set.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class _VehicleAlarmSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _VehicleAlarmSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status__VehicleAlarmSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_VehicleAlarmSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  internal static HandleRef swigRelease(_VehicleAlarmSeq obj) {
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

  /// <summary>
  /// The zero-handle check under the lock means repeated or concurrent calls delete the native
  /// object once, and the base Dispose still runs each time.
  /// </summary>
  protected override void Dispose(bool disposing) {
lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status__VehicleAlarmSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
