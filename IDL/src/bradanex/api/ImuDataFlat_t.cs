/*
 * Wraps one native IMU sample in a managed object that can be handed around as IRTPSData. The
 * sample holds a serial id, a sec plus nanosec timestamp, a packet counter, and rotational
 * velocity and linear acceleration as float_3_array values. Every accessor forwards the swigCPtr
 * handle to a csharp_fastdds_idlPINVOKE call. Setters that take wrappers or strings then rethrow
 * any pending native exception. swigCMemOwn tracks whether this object must delete the native
 * sample, and disposal clears both the flag and the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

public class ImuDataFlat_t : IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Native handle held as a HandleRef so the wrapper is not collected while a native call is using
  /// it. It becomes a zero handle after disposal.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// Set only for instances that created or copied their native sample. Wrappers from the array and
  /// string getters receive false.
  /// </summary>
  protected bool swigCMemOwn;

  internal ImuDataFlat_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for null, so callers such as the copy constructor forward a null native
  /// pointer without a managed check.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ImuDataFlat_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to another owner. It refuses with an exception when this wrapper is
  /// not the owner. Because ownership is dropped before Dispose, the sample survives and its handle
  /// is returned.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ImuDataFlat_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
    }
  }

  ~ImuDataFlat_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Locking on the instance makes the check-and-delete atomic between an explicit Dispose and
    // the finalizer. The zeroed handle then makes repeat calls harmless.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Runs only while swigCMemOwn is still true, which is cleared just above so the delete
          // cannot repeat.
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImuDataFlat_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  /// <summary>
  /// Allocates a new native sample and takes ownership of it.
  /// </summary>
  public ImuDataFlat_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_t__SWIG_0(), true) {
  }

  public ImuDataFlat_t(ImuDataFlat_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_t__SWIG_1(ImuDataFlat_t.getCPtr(x)), true) {
    // Rethrows any error the native copy stored in the pending-exception slot.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void serial_id(fixed_string_100 _serial_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_100 serial_id() {
    fixed_string_100 ret = new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_serial_id__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void sec(long _sec) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_sec__SWIG_0(swigCPtr, _sec);
  }

  public long sec() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_sec__SWIG_1(swigCPtr);
    return ret;
  }

  public void nanosec(int _nanosec) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_nanosec__SWIG_0(swigCPtr, _nanosec);
  }

  public int nanosec() {
    int ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_nanosec__SWIG_1(swigCPtr);
    return ret;
  }

  public void packet_count(ushort _packet_count) {
    // packet_count is a ushort, so values wrap past 65535 as unsigned 16-bit numbers.
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_packet_count__SWIG_0(swigCPtr, _packet_count);
  }

  public ushort packet_count() {
    ushort ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_packet_count__SWIG_1(swigCPtr);
    return ret;
  }

  public void rotational_velocity(float_3_array _rotational_velocity) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_0(swigCPtr, float_3_array.getCPtr(_rotational_velocity));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_3_array rotational_velocity() {
    // Built with cMemoryOwn false, so disposing the returned array wrapper never deletes native
    // memory.
    float_3_array ret = new float_3_array(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void linear_acceleration(float_3_array _linear_acceleration) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_0(swigCPtr, float_3_array.getCPtr(_linear_acceleration));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_3_array linear_acceleration() {
    float_3_array ret = new float_3_array(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_2(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Writes serial_id from a managed string. A pending native error is rethrown after the call.
  /// </summary>
  public void serial_id(string value)
  {
	csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_t_serial_id__SWIG_3(this.swigCPtr, value);
	if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending)
	{
		throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
	}
}
}

}
