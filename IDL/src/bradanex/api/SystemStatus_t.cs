/*
 * Exposes a native system-status record to C# as a disposable wrapper around a handle, with a
 * get/set method pair per field that forwards straight to csharp_fastdds_idlPINVOKE. Each instance
 * holds a native pointer plus an ownership flag. Objects built by the public constructors own
 * their native memory and delete it in Dispose, while objects returned by the compound-field
 * getters do not. Setters taking wrapper types or strings check SWIGPendingException after the
 * native call and rethrow any pending error, but the numeric accessors do not. After Dispose the
 * handle is zero, and later accessor calls pass that zero handle to native code.
 */
using System;

namespace IDL.bradanex.api {
  public class SystemStatus_t : IDisposable, FastDDS.IRTPSData {
    /// <summary>
    /// Native pointer held in a HandleRef so this wrapper stays reachable until a P/Invoke call
    /// using it returns.
    /// </summary>
    private global::System.Runtime.InteropServices.HandleRef swigCPtr;
    /// <summary>
    /// When true, Dispose deletes the native object. Dispose and swigRelease clear it, so the
    /// delete runs at most once.
    /// </summary>
    protected bool swigCMemOwn;

    internal SystemStatus_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    /// <summary>
    /// A null wrapper maps to a zero handle, so native calls receive a null pointer instead of this
    /// method throwing.
    /// </summary>
    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(SystemStatus_t obj) {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Hands native ownership to the caller. The flag is cleared before Dispose, so Dispose only
    /// zeroes this wrapper's handle without deleting, and the saved pointer is returned. Throws if
    /// this wrapper does not own its memory, and a null argument yields a zero handle.
    /// </summary>
    internal static global::System.Runtime.InteropServices.HandleRef swigRelease(SystemStatus_t obj) {
      if (obj != null) {
        if (!obj.swigCMemOwn)
          throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
        global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
        obj.swigCMemOwn = false;
        obj.Dispose();
        return ptr;
      } else {
        return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }

    /// <summary>
    /// Runs only when Dispose was never called, because Dispose suppresses finalization.
    /// </summary>
    ~SystemStatus_t() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The lock serializes a finalizer run against an explicit Dispose, and the zero-handle check
    /// makes repeated calls no-ops. The native delete happens only for owned memory, but the handle
    /// is zeroed either way. The disposing argument is not used.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_bradanex_api_SystemStatus_t(swigCPtr);
          }
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Returns IntPtr.Zero once the object has been disposed.
    /// </summary>
    public global::System.IntPtr GetHandle() {
      return swigCPtr.Handle;
    }

    /// <summary>
    /// The new wrapper owns the freshly created native object and frees it on Dispose.
    /// </summary>
    public SystemStatus_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SystemStatus_t__SWIG_0(), true) {
    }

    /// <summary>
    /// Copies x on the native side, and a null x is passed as a zero handle. The pending-exception
    /// check runs only after this(...) has stored the new pointer with ownership set.
    /// </summary>
    public SystemStatus_t(SystemStatus_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SystemStatus_t__SWIG_1(SystemStatus_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// getCPtr turns a null argument into a zero handle. Any error the native setter reports is
    /// raised here as a C# exception.
    /// </summary>
    public void serial_id(fixed_string_100 _serial_id) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Wraps the native result with cMemoryOwn false, so disposing the returned object never
    /// deletes the native data. Every compound getter below does the same.
    /// </summary>
    public fixed_string_100 serial_id() {
      fixed_string_100 ret = new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_serial_id__SWIG_2(swigCPtr), false);
      return ret;
    }

    public void timestamp(TimeStamp_t _timestamp) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_timestamp__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_timestamp));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public TimeStamp_t timestamp() {
      TimeStamp_t ret = new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_timestamp__SWIG_2(swigCPtr), false);
      return ret;
    }

    public void version(fixed_string_100 _version) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_version__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_version));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public fixed_string_100 version() {
      fixed_string_100 ret = new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_version__SWIG_2(swigCPtr), false);
      return ret;
    }

    public void cpu_temperature(float_vector _cpu_temperature) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_cpu_temperature__SWIG_0(swigCPtr, float_vector.getCPtr(_cpu_temperature));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public float_vector cpu_temperature() {
      float_vector ret = new float_vector(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_cpu_temperature__SWIG_2(swigCPtr), false);
      return ret;
    }

    /// <summary>
    /// sbyte limits the value to -128..127. Neither this setter nor the other numeric setters check
    /// for a pending exception.
    /// </summary>
    public void gpu_load_percent(sbyte _gpu_load_percent) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_0(swigCPtr, _gpu_load_percent);
    }

    public sbyte gpu_load_percent() {
      sbyte ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_1(swigCPtr);
      return ret;
    }

    /// <summary>
    /// Unlike the other percent fields this one is a short, so its range is -32768..32767.
    /// </summary>
    public void cpu_load_percent(short _cpu_load_percent) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_0(swigCPtr, _cpu_load_percent);
    }

    public short cpu_load_percent() {
      short ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_1(swigCPtr);
      return ret;
    }

    public void memory_usage_percent(sbyte _memory_usage_percent) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_0(swigCPtr, _memory_usage_percent);
    }

    public sbyte memory_usage_percent() {
      sbyte ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_1(swigCPtr);
      return ret;
    }

    public void memory_usage_gb(float _memory_usage_gb) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_0(swigCPtr, _memory_usage_gb);
    }

    public float memory_usage_gb() {
      float ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_1(swigCPtr);
      return ret;
    }

    public void disk_usage_percent(sbyte _disk_usage_percent) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_0(swigCPtr, _disk_usage_percent);
    }

    public sbyte disk_usage_percent() {
      sbyte ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_1(swigCPtr);
      return ret;
    }

    public void time_source(fixed_string_200 _time_source) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_time_source__SWIG_0(swigCPtr, fixed_string_200.getCPtr(_time_source));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public fixed_string_200 time_source() {
      fixed_string_200 ret = new fixed_string_200(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_time_source__SWIG_2(swigCPtr), false);
      return ret;
    }

    public void ip_addresses(fixed_string_16_vector _ip_addresses) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_ip_addresses__SWIG_0(swigCPtr, fixed_string_16_vector.getCPtr(_ip_addresses));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public fixed_string_16_vector ip_addresses() {
      fixed_string_16_vector ret = new fixed_string_16_vector(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_ip_addresses__SWIG_2(swigCPtr), false);
      return ret;
    }

    public void network_usage_Mbps(short _network_usage_Mbps) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_0(swigCPtr, _network_usage_Mbps);
    }

    public short network_usage_Mbps() {
      short ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_1(swigCPtr);
      return ret;
    }

    public void diagnostic_info(fixed_string_1000 _diagnostic_info) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_diagnostic_info__SWIG_0(swigCPtr, fixed_string_1000.getCPtr(_diagnostic_info));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public fixed_string_1000 diagnostic_info() {
      fixed_string_1000 ret = new fixed_string_1000(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_diagnostic_info__SWIG_2(swigCPtr), false);
      return ret;
    }

    /// <summary>
    /// Sets the same field as the fixed_string_100 overload but passes the C# string directly. Like
    /// the other string overloads below, it rethrows any native error after the call.
    /// </summary>
    public void serial_id(string value) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_serial_id__SWIG_3(swigCPtr, value);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public void version(string value) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_version__SWIG_3(swigCPtr, value);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public void time_source(string value) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_time_source__SWIG_3(swigCPtr, value);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public void diagnostic_info(string value) {
      csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_t_diagnostic_info__SWIG_3(swigCPtr, value);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }
  }
}
