/*
 * Wraps a native point cloud record behind a managed handle. Its header, field list, byte data and
 * point step live in native memory, and each accessor forwards to the matching native call through
 * the PINVOKE class. A wrapper owns its native object when a public constructor built it. When it
 * is built internally with cMemoryOwn false, as the header, fields and data getters do, it only
 * borrows the object. Dispose and the finalizer share one path: it deletes the native object only
 * if owned, then zeroes the handle.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointCloud : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// HandleRef pairs the native pointer with this wrapper, so the wrapper stays reachable and
  /// cannot be finalized while a native call is using the pointer.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. It is cleared before the delete, so a
  /// second Dispose or a swigRelease cannot free the object twice.
  /// </summary>
  protected bool swigCMemOwn;

  internal PointCloud(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointCloud obj) {
    // A null wrapper maps to a zero pointer instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to a new owner. Ownership is cleared first, so the Dispose that
  /// follows only zeroes this wrapper's handle and leaves the native object alive for the caller. A
  /// borrowed wrapper throws, because it has nothing to hand over.
  /// </summary>
  internal static HandleRef swigRelease(PointCloud obj) {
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

  ~PointCloud() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The instance lock serializes concurrent Dispose calls, so the native delete runs at most
    // once.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointCloud(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public PointCloud() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloud__SWIG_0(), true) {
  }

  public PointCloud(PointCloud x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloud__SWIG_1(PointCloud.getCPtr(x)), true) {
    // The native copy can leave a pending exception, which is rethrown here as a managed
    // exception.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void header(IDL.ALVETRO.Core.Header_t _header) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_header__SWIG_0(swigCPtr, IDL.ALVETRO.Core.Header_t.getCPtr(_header));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The result is built with cMemoryOwn false, so disposing it frees no native memory, and its
  /// HandleRef does not keep this PointCloud alive.
  /// </summary>
  public IDL.ALVETRO.Core.Header_t header() {
    IDL.ALVETRO.Core.Header_t ret = new IDL.ALVETRO.Core.Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_header__SWIG_1(swigCPtr), false);
    return ret;
  }

  public void fields(PointField_t_vector _fields) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_fields__SWIG_0(swigCPtr, PointField_t_vector.getCPtr(_fields));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public PointField_t_vector fields() {
    // This is a borrowed wrapper like header(); disposing it leaves the vector inside this record
    // untouched.
    PointField_t_vector ret = new PointField_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_fields__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void data(uint8_t_vector _data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_data__SWIG_0(swigCPtr, uint8_t_vector.getCPtr(_data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint8_t_vector data() {
    uint8_t_vector ret = new uint8_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_data__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void point_step(uint _point_step) {
    // Unlike the vector setters, this one checks no pending exception after the native call.
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_point_step__SWIG_0(swigCPtr, _point_step);
  }

  public uint point_step() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloud_point_step__SWIG_1(swigCPtr);
    return ret;
  }

}

}
