/*
 * Wraps a native deadline-missed status record and exposes its two counters and last instance
 * handle as properties that read and write the native fields on every access. Ownership and
 * disposal follow the same owned-flag and zero-handle scheme as the other wrappers, and the public
 * constructor creates an owned record.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class DeadlineMissedStatus : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DeadlineMissedStatus(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(DeadlineMissedStatus obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(DeadlineMissedStatus obj) {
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

  ~DeadlineMissedStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native record only when owned, and zeroes the handle so a second call does
  /// nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DeadlineMissedStatus(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public DeadlineMissedStatus() : this(fastddsPINVOKE.new_DeadlineMissedStatus(), true) {
  }

  /// <summary>
  /// No managed copy is kept; each get or set is a native call, so the value always reflects the
  /// current native state.
  /// </summary>
  public uint total_count {
    set {
      fastddsPINVOKE.DeadlineMissedStatus_total_count_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.DeadlineMissedStatus_total_count_get(swigCPtr);
      return ret;
    } 
  }

  public uint total_count_change {
    set {
      fastddsPINVOKE.DeadlineMissedStatus_total_count_change_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.DeadlineMissedStatus_total_count_change_get(swigCPtr);
      return ret;
    } 
  }

  public InstanceHandle_t last_instance_handle {
    // A null value is passed as a zero handle by getCPtr.
    set {
      fastddsPINVOKE.DeadlineMissedStatus_last_instance_handle_set(swigCPtr, InstanceHandle_t.getCPtr(value));
    } 
    get {
      // The field's pointer is wrapped without ownership, so disposing the result never frees it;
      // a zero pointer yields null.
      IntPtr cPtr = fastddsPINVOKE.DeadlineMissedStatus_last_instance_handle_get(swigCPtr);
      InstanceHandle_t ret = (cPtr == global::System.IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
      return ret;
    } 
  }

}

}
