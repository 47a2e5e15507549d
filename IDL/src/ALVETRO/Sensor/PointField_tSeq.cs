/*
 * Wraps a native sequence of PointField_t descriptors over a _PointField_tSeq base. The base
 * receives an upcast pointer while this class keeps the derived one, and disposal clears this
 * handle before the base's. At returns borrowed element wrappers by index.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointField_tSeq : _PointField_tSeq {
  /// <summary>
  /// This is the derived-type pointer; the base holds the upcast one and the ownership flag.
  /// </summary>
  private HandleRef swigCPtr;

  internal PointField_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointField_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PointField_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Deletes only when owned, clearing the flag first, then always runs the base cleanup.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointField_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PointField_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is forwarded to the native constructor unchanged, as a signed int.
  /// </summary>
  public PointField_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_tSeq__SWIG_1(max), true) {
  }

  public PointField_tSeq(PointField_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_tSeq__SWIG_2(PointField_tSeq.getCPtr(other)), true) {
    // The native copy may leave a pending exception, which is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tSeq_Count(swigCPtr);
    return ret;
  }

  public PointField_t At(uint i) {
    // The element wrapper has cMemoryOwn false, so disposing it never frees the element, and it
    // does not keep this sequence alive.
    PointField_t ret = new PointField_t(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
