/*
 * Wraps a native sequence of VehicleEvent samples and exposes construction, Count and indexed
 * access through At. Lifetime follows the owned-pointer pattern: Dispose deletes the native
 * sequence only when this object owns it.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;

public class VehicleEventSeq : _VehicleEventSeq {
  private HandleRef swigCPtr;

  internal VehicleEventSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleEventSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native sequence to the caller without deleting it, and throws when this wrapper is
  /// not the owner.
  /// </summary>
  internal static HandleRef swigRelease(VehicleEventSeq obj) {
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
  /// Deletes the native sequence at most once and only if it is owned, then zeroes the handle
  /// before the base cleans up its part.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleEventSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public VehicleEventSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleEventSeq__SWIG_0(), true) {
  }

  public VehicleEventSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleEventSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// getCPtr turns a null other into a zero handle, and any error the native copy raises is
  /// rethrown once construction returns.
  /// </summary>
  public VehicleEventSeq(VehicleEventSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleEventSeq__SWIG_2(VehicleEventSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventSeq_Count(swigCPtr);
  }

  public VehicleEvent At(uint i) {
    // Passing false means the returned VehicleEvent does not own its native element, so the
    // sequence keeps ownership of it.
    VehicleEvent ret = new VehicleEvent(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
