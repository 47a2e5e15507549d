/*
 * Adds construction, counting and indexed access on top of the _VehicleStatusSeq lifetime wrapper
 * for a native sequence of VehicleStatus. Element access hands out non-owning VehicleStatus
 * wrappers over native storage.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
/// <summary>
/// Dispose here deletes through this class's own native function, then chains to
/// _VehicleStatusSeq.Dispose, which finds swigCMemOwn already false and so does not delete the
/// object again.
/// </summary>
public class VehicleStatusSeq : _VehicleStatusSeq {
  private HandleRef swigCPtr;

  internal VehicleStatusSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleStatusSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  internal static HandleRef swigRelease(VehicleStatusSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleStatusSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public VehicleStatusSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatusSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed to native code unchanged.
  /// </summary>
  public VehicleStatusSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatusSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// getCPtr maps a null other to a zero pointer. A native failure during the copy is rethrown only
  /// after the wrapper has been built around the returned pointer.
  /// </summary>
  public VehicleStatusSeq(VehicleStatusSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatusSeq__SWIG_2(VehicleStatusSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusSeq_Count(swigCPtr);
    return ret;
  }

  public VehicleStatus At(uint i) {
    // The element wrapper is created with cMemoryOwn false, so disposing it never deletes the
    // native element.
    VehicleStatus ret = new VehicleStatus(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusSeq_At(swigCPtr, i), false);
    return ret;
  }

}
}
