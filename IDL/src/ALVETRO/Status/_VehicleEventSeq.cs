/*
 * Gives C# a handle on the native _VehicleEventSeq as a LoanableCollection, with nothing beyond
 * lifetime control. Deletion happens in Dispose only while swigCMemOwn is set, and swigRelease
 * clears that flag so that the caller receives a still-live pointer.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class _VehicleEventSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _VehicleEventSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status__VehicleEventSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_VehicleEventSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  internal static HandleRef swigRelease(_VehicleEventSeq obj) {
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
  /// A non-owning wrapper only zeroes its pointer here, so the native object outlives it.
  /// </summary>
  protected override void Dispose(bool disposing) {
lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status__VehicleEventSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
