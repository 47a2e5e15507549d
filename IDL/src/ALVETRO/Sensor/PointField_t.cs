/*
 * Wraps one native field descriptor of a point cloud. Its format, offset, datatype and count each
 * have a setter and getter that forward to native memory. The two enum properties cross the
 * boundary as int and are cast on the way in and out. A native value that matches no named member
 * therefore comes back as an unnamed enum value rather than throwing. Ownership and disposal
 * follow the same rule as PointCloud.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointField_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  /// <summary>
  /// Set only for wrappers from public constructors; cleared before the native delete so it runs
  /// once.
  /// </summary>
  protected bool swigCMemOwn;

  internal PointField_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointField_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PointField_t obj) {
    // Transfers ownership by clearing the flag before Dispose, so the native object is kept; a
    // borrowed wrapper throws.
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

  ~PointField_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps the delete from running twice under concurrent Dispose calls.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointField_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public PointField_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_t__SWIG_0(), true) {
  }

  public PointField_t(PointField_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_t__SWIG_1(PointField_t.getCPtr(x)), true) {
    // Native copy errors are rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void format(PointFieldContent_e _format) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_format__SWIG_0(swigCPtr, (int)_format);
  }

  public PointFieldContent_e format() {
    // The int from native code is cast straight to the enum without validation.
    PointFieldContent_e ret = (PointFieldContent_e)csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_format__SWIG_1(swigCPtr);
    return ret;
  }

  public void offset(uint _offset) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_offset__SWIG_0(swigCPtr, _offset);
  }

  public uint offset() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_offset__SWIG_1(swigCPtr);
    return ret;
  }

  public void datatype(PointFieldDataType_e _datatype) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_datatype__SWIG_0(swigCPtr, (int)_datatype);
  }

  public PointFieldDataType_e datatype() {
    // The same unchecked int-to-enum cast as format().
    PointFieldDataType_e ret = (PointFieldDataType_e)csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_datatype__SWIG_1(swigCPtr);
    return ret;
  }

  public void count(uint _count) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_count__SWIG_0(swigCPtr, _count);
  }

  public uint count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_t_count__SWIG_1(swigCPtr);
    return ret;
  }

}

}
