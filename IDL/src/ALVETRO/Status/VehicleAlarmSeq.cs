/*
 * Wraps a native sequence of vehicle alarm samples, giving its element count and indexed access.
 * The sequence may own its native memory, but elements returned by At are non-owning views into
 * it.
 */
namespace IDL.ALVETRO.Status {

using System;
using System.Runtime.InteropServices;

public class VehicleAlarmSeq : _VehicleAlarmSeq {
  /// <summary>
  /// Handle to the native sequence as this type, separate from the upcast pointer the base class
  /// holds; Dispose zeroes it.
  /// </summary>
  private HandleRef swigCPtr;

  internal VehicleAlarmSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleAlarmSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleAlarmSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(VehicleAlarmSeq obj) {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleAlarmSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public VehicleAlarmSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleAlarmSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max goes unchanged to the native constructor, and this wrapper owns the result.
  /// </summary>
  public VehicleAlarmSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleAlarmSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Null other is passed as a zero handle, and any exception the native copy recorded is rethrown
  /// before the constructor returns.
  /// </summary>
  public VehicleAlarmSeq(VehicleAlarmSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleAlarmSeq__SWIG_2(VehicleAlarmSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleAlarmSeq_Count(swigCPtr);
    return returnValue;
  }

  /// <summary>
  /// Built with ownership false, so the element wrapper never deletes the element. Indices run from
  /// 0 to Count() minus 1, for example 0 and 1 when Count() is 2.
  /// </summary>
  public VehicleAlarm At(uint i) {
    VehicleAlarm returnValue = new VehicleAlarm(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleAlarmSeq_At(swigCPtr, i), false);
    return returnValue;
  }

}

}
