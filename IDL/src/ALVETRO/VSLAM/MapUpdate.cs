/*
 * Wraps a native MapUpdate record behind a HandleRef, exposing landmarks, H_frame_0, id and
 * timestamp_ns through csharp_fastdds_idlPINVOKE calls, and implements IRTPSData. Lifetime follows
 * the same pattern as LoopUpdate: swigCMemOwn decides whether Dispose or the finalizer deletes the
 * native object, and the handle is zeroed afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.VSLAM {

using FastDDS;
public class MapUpdate : IDisposable, IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal MapUpdate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MapUpdate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Clears ownership before Dispose, so the native object survives and the caller gets its handle;
  /// throws when not owned and returns a zero handle for null.
  /// </summary>
  internal static HandleRef swigRelease(MapUpdate obj) {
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

  ~MapUpdate() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes only when owned; the handle is zeroed either way, so later calls and calls after
  /// swigRelease are no-ops.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_MapUpdate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle()
        {
            return swigCPtr.Handle;		
  }

  public MapUpdate() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_MapUpdate__SWIG_0(), true) {
  }

  /// <summary>
  /// Native errors raised while building from x surface as the pending exception thrown here.
  /// </summary>
  public MapUpdate(MapUpdate x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_MapUpdate__SWIG_1(MapUpdate.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// A null argument is sent as a zero handle via getCPtr; native failures are rethrown right after
  /// the call.
  /// </summary>
  public void landmarks(ColoredPoints_t _landmarks) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_0(swigCPtr, ColoredPoints_t.getCPtr(_landmarks));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a non-owning wrapper, so disposing it leaves the native data it points to untouched.
  /// </summary>
  public ColoredPoints_t landmarks() {
    ColoredPoints_t ret = new ColoredPoints_t(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void H_frame_0(double_16_array _H_frame_0) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_0(swigCPtr, double_16_array.getCPtr(_H_frame_0));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public double_16_array H_frame_0() {
    double_16_array ret = new double_16_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_1(swigCPtr), false);
    return ret;
  }

  public void id(ulong _id) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_id__SWIG_0(swigCPtr, _id);
  }

  public ulong id() {
    ulong ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_id__SWIG_1(swigCPtr);
    return ret;
  }

  public void timestamp_ns(long _timestamp_ns) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_0(swigCPtr, _timestamp_ns);
  }

  public long timestamp_ns() {
    long ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_1(swigCPtr);
    return ret;
  }

}

}
