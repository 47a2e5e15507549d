/*
 * Wraps a native TimeStatus_t record so managed code can read and write its fields through calls
 * into csharp_fastdds_idlPINVOKE on a stored handle. Each instance pairs that handle with an
 * ownership flag. Objects built by the public constructors own their native memory and delete it
 * once, on Dispose or finalization. TimeStamp_t values returned by the getters do not own theirs.
 * Setters that take wrapper objects rethrow any exception the native side left pending.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

public class TimeStatus_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Native pointer held as a HandleRef, which keeps this wrapper reachable for the length of each
  /// P/Invoke call so the finalizer cannot run mid-call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must delete the native object; it is cleared before deletion or
  /// hand-off so deletion happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal TimeStatus_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TimeStatus_t obj) {
    // A null wrapper maps to a zero handle instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. The flag is cleared before Dispose, so Dispose only
  /// zeroes the handle and deletes nothing, and the old handle is returned. Throws if this wrapper
  /// does not own the memory; null yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(TimeStatus_t obj) {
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

  ~TimeStatus_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps Dispose and the finalizer from racing, and zeroing the handle afterwards
    // makes any second call a no-op.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_TimeStatus_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public TimeStatus_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStatus_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies x on the native side; a null x is passed as a zero handle, and any error the native
  /// code recorded is rethrown here.
  /// </summary>
  public TimeStatus_t(TimeStatus_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStatus_t__SWIG_1(TimeStatus_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void microcontroller_time(TimeStamp_t _microcontroller_time) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_microcontroller_time__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_microcontroller_time));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The result wraps the returned pointer with ownership false, so disposing it never deletes
  /// anything.
  /// </summary>
  public TimeStamp_t microcontroller_time() {
    return new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_microcontroller_time__SWIG_2(swigCPtr), false);
  }

  public void pps_time(TimeStamp_t _pps_time) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_time__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_pps_time));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeStamp_t pps_time() {
    return new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_time__SWIG_2(swigCPtr), false);
  }

  public void pps_state(PPSState_e _pps_state) {
    // The enum travels as its int value; pps_state() casts the int back without a range check, so
    // unnamed values pass through unchanged.
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_state__SWIG_0(swigCPtr, (int)_pps_state);
  }

  public PPSState_e pps_state() {
    return (PPSState_e)csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_state__SWIG_1(swigCPtr);
  }

  public void pps_trigger_count(long _pps_trigger_count) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_0(swigCPtr, _pps_trigger_count);
  }

  public long pps_trigger_count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_1(swigCPtr);
  }

  public void pps_tag_count(long _pps_tag_count) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_tag_count__SWIG_0(swigCPtr, _pps_tag_count);
  }

  public long pps_tag_count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pps_tag_count__SWIG_1(swigCPtr);
  }

  public void pulse_variance_us(long _pulse_variance_us) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_0(swigCPtr, _pulse_variance_us);
  }

  public long pulse_variance_us() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_1(swigCPtr);
  }
}

}
