/*
 * Wraps a native sequence of VehicleProgression samples, giving managed code constructors, Count
 * and element access through At. Ownership of the native sequence follows the same flag-based
 * pattern: Dispose frees it only when this wrapper owns it.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;

public class VehicleProgressionSeq : _VehicleProgressionSeq {
  private HandleRef swigCPtr;

  internal VehicleProgressionSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleProgressionSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Releases ownership to the caller without freeing the native sequence, and throws if this
  /// wrapper never owned it.
  /// </summary>
  internal static HandleRef swigRelease(VehicleProgressionSeq obj) {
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
  /// Frees the native sequence at most once and only when owned, then zeroes the handle before the
  /// base disposes.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleProgressionSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public VehicleProgressionSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgressionSeq__SWIG_0(), true) {
  }

  public VehicleProgressionSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgressionSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other reaches native code as a zero handle, and any error the native copy reports is
  /// rethrown after construction.
  /// </summary>
  public VehicleProgressionSeq(VehicleProgressionSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgressionSeq__SWIG_2(VehicleProgressionSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionSeq_Count(swigCPtr);
  }

  public VehicleProgression At(uint i) {
    // Passing false as the ownership flag means the returned VehicleProgression does not own its
    // element, so the sequence keeps ownership of it.
    VehicleProgression ret = new VehicleProgression(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
