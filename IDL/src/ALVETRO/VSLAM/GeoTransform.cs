/*
 * Holds a native record of three doubles (longitude, latitude and depth) and three fixed-size
 * double arrays, exposed through paired getter and setter methods and sent through FastDDS as
 * IRTPSData. Lifetime works as in ColoredPoints_t: swigCPtr addresses the native object, and
 * swigCMemOwn says whether this wrapper deletes it. Setters that take an array wrapper rethrow any
 * pending native exception.
 */
namespace IDL.ALVETRO.VSLAM {

using System;
using System.Runtime.InteropServices;
using FastDDS;

public class GeoTransform : IDisposable, IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal GeoTransform(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets native calls accept a null wrapper: it becomes a zero handle instead of raising a
  /// NullReferenceException here.
  /// </summary>
  internal static HandleRef getCPtr(GeoTransform obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Once this returns, this wrapper's handle is zero, so any later accessor call on it passes a
  /// null pointer.
  /// </summary>
  internal static HandleRef swigRelease(GeoTransform obj) {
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

  ~GeoTransform() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Runs from both Dispose and the finalizer. Under the lock, only an owning wrapper with a
  /// nonzero handle calls delete. The handle is then zeroed, so the delete runs at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_GeoTransform(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() { return swigCPtr.Handle; }
  public GeoTransform() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_GeoTransform__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies x into a new native object owned by the new wrapper. A native failure during the copy
  /// is raised after construction from the pending exception.
  /// </summary>
  public GeoTransform(GeoTransform x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_GeoTransform__SWIG_1(GeoTransform.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Scalar setters pass the value straight through and check for no pending exception, unlike the
  /// array setters below.
  /// </summary>
  public void longitude(double _longitude) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_longitude__SWIG_0(swigCPtr, _longitude);
  }

  public double longitude() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_longitude__SWIG_1(swigCPtr);
  }

  public void latitude(double _latitude) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_latitude__SWIG_0(swigCPtr, _latitude);
  }

  public double latitude() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_latitude__SWIG_1(swigCPtr);
  }

  public void depth(double _depth) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_depth__SWIG_0(swigCPtr, _depth);
  }

  public double depth() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_depth__SWIG_1(swigCPtr);
  }

  public void R_sensor_world(double_9_array _R_sensor_world) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_0(swigCPtr, double_9_array.getCPtr(_R_sensor_world));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a non-owning wrapper. Disposing it frees nothing, so the native memory stays this
  /// GeoTransform's responsibility.
  /// </summary>
  public double_9_array R_sensor_world() {
    return new double_9_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_1(swigCPtr), false);
  }

  public void H_kf_init(double_16_array _H_kf_init) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_0(swigCPtr, double_16_array.getCPtr(_H_kf_init));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public double_16_array H_kf_init() {
    return new double_16_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_1(swigCPtr), false);
  }

  /// <summary>
  /// Passes the array by its handle, so a null wrapper becomes a zero handle through getCPtr. Any
  /// native error is rethrown on the next line.
  /// </summary>
  public void H_sensor_body(double_16_array _H_sensor_body) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_0(swigCPtr, double_16_array.getCPtr(_H_sensor_body));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public double_16_array H_sensor_body() {
    return new double_16_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_1(swigCPtr), false);
  }

}

}
