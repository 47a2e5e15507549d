/*
 * Wraps a native TriggerStatus_t with a camera identifier and two long fields, accessed through
 * csharp_fastdds_idlPINVOKE using the stored handle. Owned objects delete their native memory
 * once, on Dispose or finalization, and swigRelease transfers that memory to a caller instead.
 * camera_id can be set either from a fixed_string_100 wrapper or directly from a .NET string.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

public class TriggerStatus_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TriggerStatus_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TriggerStatus_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The ownership check runs before anything changes, so a failed release leaves the object fully
  /// usable.
  /// </summary>
  internal static HandleRef swigRelease(TriggerStatus_t obj) {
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

  ~TriggerStatus_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// disposing is not consulted: the finalizer path and Dispose() release memory identically.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_TriggerStatus_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public TriggerStatus_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TriggerStatus_t__SWIG_0(), true) {
  }

  public TriggerStatus_t(TriggerStatus_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TriggerStatus_t__SWIG_1(TriggerStatus_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void camera_id(fixed_string_100 _camera_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_camera_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_camera_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Non-owning wrapper over the returned pointer; disposing it frees nothing.
  /// </summary>
  public fixed_string_100 camera_id() {
    return new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_camera_id__SWIG_2(swigCPtr), false);
  }

  /// <summary>
  /// The long value passes straight through, with no sign or range check on the managed side.
  /// </summary>
  public void trigger_count(long _trigger_count) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_trigger_count__SWIG_0(swigCPtr, _trigger_count);
  }

  public long trigger_count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_trigger_count__SWIG_1(swigCPtr);
  }

  public void strobe_count(long _strobe_count) {
    csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_strobe_count__SWIG_0(swigCPtr, _strobe_count);
  }

  public long strobe_count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_strobe_count__SWIG_1(swigCPtr);
  }

  /// <summary>
  /// This overload hands a .NET string to the P/Invoke call directly, with no fixed_string_100
  /// wrapper, and then rethrows any exception the native side left pending.
  /// </summary>
  public void camera_id(string value) 
{
    csharp_fastdds_idlPINVOKE.bradanex_api_TriggerStatus_t_camera_id__SWIG_3(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }
}

}
