/*
 * Wraps a status mask and offers static factories for common masks plus an is_active test. Each
 * factory call gets a fresh object from fastddsPINVOKE and returns an owning wrapper, so callers
 * should Dispose it; otherwise the finalizer deletes it. Ownership transfer and disposal follow
 * the same lock-guarded, delete-at-most-once steps as the other owning wrappers.
 */
namespace FastDDS {

public class StatusMask : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// With cMemoryOwn true, as every factory passes, Dispose deletes the object.
  /// </summary>
  internal StatusMask(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(StatusMask obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Release throws on a borrowed mask. Factory results are owned, so each can be released once.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(StatusMask obj) {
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

  ~StatusMask() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle marks a mask already disposed or released, so nothing is deleted twice.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_StatusMask(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Two calls return two separate wrappers, and comparing them with == compares references, not
  /// masks.
  /// </summary>
  public static StatusMask none() {
    return new StatusMask(fastddsPINVOKE.StatusMask_none(), true);
  }

  public static StatusMask all() {
    return new StatusMask(fastddsPINVOKE.StatusMask_all(), true);
  }

  public static StatusMask data_available() {
    return new StatusMask(fastddsPINVOKE.StatusMask_data_available(), true);
  }

  public static StatusMask subscription_matched() {
    return new StatusMask(fastddsPINVOKE.StatusMask_subscription_matched(), true);
  }

  public static StatusMask requested_deadline_missed() {
    return new StatusMask(fastddsPINVOKE.StatusMask_requested_deadline_missed(), true);
  }

  public static StatusMask liveliness_changed() {
    return new StatusMask(fastddsPINVOKE.StatusMask_liveliness_changed(), true);
  }

  public static StatusMask requested_incompatible_qos() {
    return new StatusMask(fastddsPINVOKE.StatusMask_requested_incompatible_qos(), true);
  }

  public static StatusMask sample_lost() {
    return new StatusMask(fastddsPINVOKE.StatusMask_sample_lost(), true);
  }

  public static StatusMask sample_rejected() {
    return new StatusMask(fastddsPINVOKE.StatusMask_sample_rejected(), true);
  }

public bool is_active(StatusMask status) {
    // A null status is sent as a zero handle through getCPtr. The test itself runs in
    // fastddsPINVOKE.StatusMask_is_active.
    return fastddsPINVOKE.StatusMask_is_active(swigCPtr, StatusMask.getCPtr(status));
  }

}

}
