/*
 * Wraps a native sequence of Fls elements behind a handle so managed code can build, copy, count
 * and index it. Each public constructor creates a new native sequence and marks this wrapper as
 * its owner. Dispose frees native memory only while it is owned. swigRelease hands ownership to
 * the caller instead.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class FlsSeq : _FlsSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the upcast pointer, while this class keeps the original pointer for its
  /// own native calls.
  /// </summary>
  internal FlsSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(FlsSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Clears ownership before Dispose so the native sequence is not deleted. The caller then holds
  /// the still-valid pointer.
  /// </summary>
  internal static HandleRef swigRelease(FlsSeq obj) {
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
  /// After the handle is zeroed, later Dispose calls skip the native delete and only reach the
  /// base.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_FlsSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public FlsSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_FlsSeq__SWIG_0(), true) {
  }

  public FlsSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_FlsSeq__SWIG_1(max), true) {
  }

  public FlsSeq(FlsSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_FlsSeq__SWIG_2(FlsSeq.getCPtr(other)), true) {
    // An error raised during the native copy is only recorded there, so it is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsSeq_Count(swigCPtr);
  }

  /// <summary>
  /// Passes false, so the Fls wrapper is marked as not owning the element.
  /// </summary>
  public Fls At(uint i) {
    return new Fls(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsSeq_At(swigCPtr, i), false);
  }

}

}
