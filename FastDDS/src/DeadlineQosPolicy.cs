/*
 * Wraps a native deadline policy behind a managed handle and forwards clear and the period value
 * to fastddsPINVOKE calls. The inherited swigCMemOwn flag decides whether Dispose deletes the
 * native object, and swigRelease hands that ownership to the caller.
 */
namespace FastDDS {

using global::System;
using global::System.Runtime.InteropServices;

public class DeadlineQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the pointer converted by DeadlineQosPolicy_SWIGUpcast, while this class keeps
  /// the unconverted one, so each level calls native code with the pointer its own functions take.
  /// </summary>
  internal DeadlineQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DeadlineQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DeadlineQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(DeadlineQosPolicy obj) {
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
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DeadlineQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DeadlineQosPolicy() : this(fastddsPINVOKE.new_DeadlineQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.DeadlineQosPolicy_clear(swigCPtr);
  }

  public Time_t period {
    set {
      fastddsPINVOKE.DeadlineQosPolicy_period_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DeadlineQosPolicy_period_get(swigCPtr);
      // The wrapper is built with ownership false, marking it as not owning its native memory; a
      // zero pointer gives null instead of a wrapper.
      Time_t ret = (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
      return ret;
    } 
  }

}

}
