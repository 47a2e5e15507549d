/*
 * Wraps a native sequence of PointCloud records over a _PointCloudSeq base. The base receives an
 * upcast pointer while this class keeps the derived one, and Dispose clears both in turn. At reads
 * elements by index and returns borrowed PointCloud wrappers.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointCloudSeq : _PointCloudSeq {
  /// <summary>
  /// This is the derived-type pointer; the base stores the upcast one and the ownership flag.
  /// </summary>
  private HandleRef swigCPtr;

  internal PointCloudSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointCloudSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PointCloudSeq obj) {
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
  /// Deletes only when owned, clearing the flag first, then always lets the base release its
  /// handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointCloudSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PointCloudSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloudSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is forwarded unchanged as a signed int.
  /// </summary>
  public PointCloudSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloudSeq__SWIG_1(max), true) {
  }

  public PointCloudSeq(PointCloudSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloudSeq__SWIG_2(PointCloudSeq.getCPtr(other)), true) {
    // The native copy may leave a pending exception, which is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudSeq_Count(swigCPtr);
    return ret;
  }

  public PointCloud At(uint i) {
    // The element wrapper has cMemoryOwn false, so disposing it frees nothing, and it does not
    // keep this sequence alive.
    PointCloud ret = new PointCloud(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
