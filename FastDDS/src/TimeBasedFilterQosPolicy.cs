/*
 * Wraps a native policy object whose base part is handled by Parameter_t, which also holds the
 * inherited ownership flag. When the object is owned, Dispose deletes it through this class's own
 * delete call and zeroes this class's handle. The base cleanup then runs with the flag already
 * cleared. minimum_separation reads and writes a Time_t field through native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class TimeBasedFilterQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// Parameter_t receives the pointer converted by the upcast call, while this class keeps cPtr, so
  /// each level passes its own pointer to its own native calls.
  /// </summary>
  internal TimeBasedFilterQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TimeBasedFilterQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TimeBasedFilterQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TimeBasedFilterQosPolicy obj) {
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
          fastddsPINVOKE.delete_TimeBasedFilterQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public TimeBasedFilterQosPolicy() : this(fastddsPINVOKE.new_TimeBasedFilterQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.TimeBasedFilterQosPolicy_clear(swigCPtr);
  }

  public Time_t minimum_separation {
    set {
      fastddsPINVOKE.TimeBasedFilterQosPolicy_minimum_separation_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.TimeBasedFilterQosPolicy_minimum_separation_get(swigCPtr);
      // A zero pointer yields null; otherwise the Time_t is created with false as its ownership
      // flag.
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

}

}
