/*
 * Wraps a native record behind a handle and exposes it as paired overloads: a method with an
 * argument writes a field and one without reads it, each forwarding to the interop class. The
 * ownership flag decides whether Dispose or the finalizer deletes the native object. Most setters
 * rethrow an exception the native side left pending. The first line turns off the
 * missing-XML-comment warning.
 */
#pragma warning disable 1591

namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;
using FastDDS;

public class ImuData_t : IDisposable, IRTPSData {
  /// <summary>
  /// Native address; it is reset to zero once disposed or released, after which every accessor
  /// passes a zero handle.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must delete the native object; it is cleared before deletion so
  /// deletion happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal ImuData_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImuData_t obj) {
    // A null wrapper maps to a zero handle instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out by returning the live pointer, clearing the flag so Dispose skips
  /// deletion, and leaving this wrapper with a zero handle. It throws if the wrapper never owned
  /// the memory, and a null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(ImuData_t obj) {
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

  ~ImuData_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Locking on the instance keeps concurrent Dispose calls from deleting the same object twice;
    // a later call finds a zero handle and does nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImuData_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public ImuData_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuData_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies through native code, and a null source is passed as a zero handle. Any native error
  /// surfaces as the pending exception thrown here after construction.
  /// </summary>
  public ImuData_t(ImuData_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuData_t__SWIG_1(ImuData_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void serial_id(fixed_string_100 _serial_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned wrapper is built with ownership false, so disposing it never deletes what it
  /// points at.
  /// </summary>
  public fixed_string_100 serial_id() {
    return new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_serial_id__SWIG_2(swigCPtr), false);
  }

  public void timestamp(TimeStamp_t _timestamp) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_timestamp__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_timestamp));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeStamp_t timestamp() {
    return new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_timestamp__SWIG_2(swigCPtr), false);
  }

  /// <summary>
  /// Unlike the setters taking wrapper or string arguments, this one checks no pending exception.
  /// </summary>
  public void packet_count(ushort _packet_count) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_packet_count__SWIG_0(swigCPtr, _packet_count);
  }

  public ushort packet_count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_packet_count__SWIG_1(swigCPtr);
  }

  public void rotational_velocity(float_3_array _rotational_velocity) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_rotational_velocity__SWIG_0(swigCPtr, float_3_array.getCPtr(_rotational_velocity));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_3_array rotational_velocity() {
    return new float_3_array(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_rotational_velocity__SWIG_2(swigCPtr), false);
  }

  public void linear_acceleration(float_3_array _linear_acceleration) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_linear_acceleration__SWIG_0(swigCPtr, float_3_array.getCPtr(_linear_acceleration));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_3_array linear_acceleration() {
    return new float_3_array(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_linear_acceleration__SWIG_2(swigCPtr), false);
  }

  /// <summary>
  /// String overload of the serial_id setter; it passes the managed string across the interop
  /// boundary and rethrows any pending native error.
  /// </summary>
  public void serial_id(string value) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_t_serial_id__SWIG_3(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
