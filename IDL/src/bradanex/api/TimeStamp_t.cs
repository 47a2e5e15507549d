/*
 * Wraps a native timestamp made of seconds, nanoseconds and a time-source enum, using the same
 * ownership and disposal scheme as SystemStatus_t. Instances built by the public constructors own
 * their native memory, and those returned by SystemStatus_t.timestamp() do not. Only the copy
 * constructor checks for a pending native exception.
 */
using System;

namespace IDL.bradanex.api {
  public class TimeStamp_t : IDisposable, FastDDS.IRTPSData {
    private global::System.Runtime.InteropServices.HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal TimeStamp_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static global::System.Runtime.InteropServices.HandleRef getCPtr(TimeStamp_t obj) {
      return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    internal static global::System.Runtime.InteropServices.HandleRef swigRelease(TimeStamp_t obj) {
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

    ~TimeStamp_t() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Deletes the native timestamp only when this wrapper owns it. Zeroing the handle makes any
    /// later call a no-op.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_bradanex_api_TimeStamp_t(swigCPtr);
          }
          swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
      }
    }

    public global::System.IntPtr GetHandle() {
      return swigCPtr.Handle;
    }

    public TimeStamp_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStamp_t__SWIG_0(), true) {
    }

    /// <summary>
    /// A null x is passed as a zero handle. Any native error is rethrown only after the wrapper has
    /// taken ownership of the new pointer.
    /// </summary>
    public TimeStamp_t(TimeStamp_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStamp_t__SWIG_1(TimeStamp_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public void sec(long _sec) {
      csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_sec__SWIG_0(swigCPtr, _sec);
    }

    public long sec() {
      long ret = csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_sec__SWIG_1(swigCPtr);
      return ret;
    }

    /// <summary>
    /// This side does no range check, so a value of 1000000000 or more, or a negative value, is
    /// passed through unchanged.
    /// </summary>
    public void nanosec(int _nanosec) {
      csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_nanosec__SWIG_0(swigCPtr, _nanosec);
    }

    public int nanosec() {
      int ret = csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_nanosec__SWIG_1(swigCPtr);
      return ret;
    }

    /// <summary>
    /// The enum crosses to native code as its int value.
    /// </summary>
    public void time_source(TimeSource_e _time_source) {
      csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_time_source__SWIG_0(swigCPtr, (int)_time_source);
    }

    /// <summary>
    /// The int is cast back without validation, so a native value that matches no TimeSource_e
    /// member still comes back as that bare number.
    /// </summary>
    public TimeSource_e time_source() {
      TimeSource_e ret = (TimeSource_e)csharp_fastdds_idlPINVOKE.bradanex_api_TimeStamp_t_time_source__SWIG_1(swigCPtr);
      return ret;
    }

  }
}
