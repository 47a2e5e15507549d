/*
 * Wraps a native policy holding an enabled flag and a duration, and exposes both, plus clear,
 * through fastddsPINVOKE calls on the handle kept in swigCPtr. The lifetime of the native object
 * is governed by the ownership flag inherited from Parameter_t.
 */
namespace FastDDS {

using global::System;
using global::System.Runtime.InteropServices;

public class DisablePositiveACKsQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  internal DisablePositiveACKsQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DisablePositiveACKsQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DisablePositiveACKsQosPolicy obj) {
    // A null wrapper maps to a zero handle instead of throwing, so callers passing null reach
    // native code with a zero pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(DisablePositiveACKsQosPolicy obj) {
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

  protected override void Dispose(bool disposing) {
    // Locking on the instance stops two concurrent Dispose calls from both seeing a nonzero handle
    // and deleting the native object twice. Resetting the handle makes later calls skip the delete
    // and only reach the base.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DisablePositiveACKsQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DisablePositiveACKsQosPolicy() : this(fastddsPINVOKE.new_DisablePositiveACKsQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.DisablePositiveACKsQosPolicy_clear(swigCPtr);
  }

  public bool enabled {
    set {
      fastddsPINVOKE.DisablePositiveACKsQosPolicy_enabled_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.DisablePositiveACKsQosPolicy_enabled_get(swigCPtr);
      return ret;
    } 
  }

  public Time_t duration {
    set {
      fastddsPINVOKE.DisablePositiveACKsQosPolicy_duration_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DisablePositiveACKsQosPolicy_duration_get(swigCPtr);
      // A zero native result becomes null; otherwise the returned Time_t is marked as not owning
      // its native memory.
      Time_t ret = (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
      return ret;
    } 
  }

}

}
