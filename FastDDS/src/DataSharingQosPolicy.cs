/*
 * Wraps a native data-sharing QoS policy and forwards each getter and setter to a fastddsPINVOKE
 * entry point, using the stored native handle. The wrapper either owns its native counterpart,
 * which it deletes on Dispose, or only borrows it; swigRelease hands ownership over to the caller.
 * Calls that can raise a native error check SWIGPendingException right after the native call and
 * rethrow it in managed code. Wrappers returned by domain_ids and data_sharing_listener_thread are
 * created without ownership, so disposing them deletes nothing native.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class DataSharingQosPolicy : Parameter_t {
  /// <summary>
  /// This class keeps its own handle, while the base Parameter_t is given the pointer converted by
  /// DataSharingQosPolicy_SWIGUpcast, so the two are stored separately.
  /// </summary>
  private HandleRef swigCPtr;

  internal DataSharingQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DataSharingQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native calls can receive an absent argument.
  /// </summary>
  internal static HandleRef getCPtr(DataSharingQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out. It throws if this wrapper does not own the native object; otherwise
  /// it clears the flag before Dispose, so the native policy survives, and returns its pointer to
  /// the new owner. A null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(DataSharingQosPolicy obj) {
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

  /// <summary>
  /// Under a lock, deletes the native policy only when it is owned and still set, then zeroes the
  /// handle, so a repeated Dispose deletes nothing. The parent wrapper is disposed last.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataSharingQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DataSharingQosPolicy() : this(fastddsPINVOKE.new_DataSharingQosPolicy__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies b on the native side, and the new wrapper owns the copy. A native error during the copy
  /// surfaces as an exception once construction returns.
  /// </summary>
  public DataSharingQosPolicy(DataSharingQosPolicy b) : this(fastddsPINVOKE.new_DataSharingQosPolicy__SWIG_1(DataSharingQosPolicy.getCPtr(b)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void clear() {
    fastddsPINVOKE.DataSharingQosPolicy_clear(swigCPtr);
  }

  /// <summary>
  /// The native integer is cast to DataSharingKind without any range check.
  /// </summary>
  public DataSharingKind kind() {
    return (DataSharingKind)fastddsPINVOKE.DataSharingQosPolicy_kind(swigCPtr);
  }

  public string shm_directory() {
    return fastddsPINVOKE.DataSharingQosPolicy_shm_directory(swigCPtr);
  }

  /// <summary>
  /// The vector wrapper is created with ownership false, so disposing it leaves the native vector
  /// in place.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_unsigned_long_long_t domain_ids() {
    return new SWIGTYPE_p_std__vectorT_unsigned_long_long_t(fastddsPINVOKE.DataSharingQosPolicy_domain_ids(swigCPtr), false);
  }

  public void set_max_domains(uint size) {
    fastddsPINVOKE.DataSharingQosPolicy_set_max_domains(swigCPtr, size);
  }

  public uint max_domains() {
    return fastddsPINVOKE.DataSharingQosPolicy_max_domains(swigCPtr);
  }

  public void automatic() {
    fastddsPINVOKE.DataSharingQosPolicy_automatic__SWIG_0(swigCPtr);
  }

  public void automatic(SWIGTYPE_p_std__vectorT_unsigned_short_t domain_ids) {
    fastddsPINVOKE.DataSharingQosPolicy_automatic__SWIG_1(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_short_t.getCPtr(domain_ids));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void automatic(string directory) {
    fastddsPINVOKE.DataSharingQosPolicy_automatic__SWIG_2(swigCPtr, directory);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void automatic(string directory, SWIGTYPE_p_std__vectorT_unsigned_short_t domain_ids) {
    fastddsPINVOKE.DataSharingQosPolicy_automatic__SWIG_3(swigCPtr, directory, SWIGTYPE_p_std__vectorT_unsigned_short_t.getCPtr(domain_ids));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void on(string directory) {
    fastddsPINVOKE.DataSharingQosPolicy_on__SWIG_0(swigCPtr, directory);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void on(string directory, SWIGTYPE_p_std__vectorT_unsigned_short_t domain_ids) {
    fastddsPINVOKE.DataSharingQosPolicy_on__SWIG_1(swigCPtr, directory, SWIGTYPE_p_std__vectorT_unsigned_short_t.getCPtr(domain_ids));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void off() {
    fastddsPINVOKE.DataSharingQosPolicy_off(swigCPtr);
  }

  public void add_domain_id(ushort id) {
    fastddsPINVOKE.DataSharingQosPolicy_add_domain_id__SWIG_0(swigCPtr, id);
  }

  /// <summary>
  /// Same operation for a 64-bit id, forwarded to a separate native overload.
  /// </summary>
  public void add_domain_id(ulong id) {
    fastddsPINVOKE.DataSharingQosPolicy_add_domain_id__SWIG_1(swigCPtr, id);
  }

  /// <summary>
  /// The returned ThreadSettings wrapper does not own its native object, so disposing it frees
  /// nothing.
  /// </summary>
  public ThreadSettings data_sharing_listener_thread() {
    return new ThreadSettings(fastddsPINVOKE.DataSharingQosPolicy_data_sharing_listener_thread__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// value is passed by handle, and a null value becomes a zero handle for the native call.
  /// </summary>
  public void data_sharing_listener_thread(ThreadSettings value) {
    fastddsPINVOKE.DataSharingQosPolicy_data_sharing_listener_thread__SWIG_1(swigCPtr, ThreadSettings.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
