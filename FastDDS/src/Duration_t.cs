/*
 * Wraps a native duration value as a subclass of Time_t, with the same handle, upcast and
 * ownership pattern. Public constructors create owned native objects, and Dispose deletes them
 * through delete_Duration_t before passing control to Time_t.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class Duration_t : Time_t {
  private HandleRef swigCPtr;

  internal Duration_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.Duration_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Duration_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Ownership is cleared before Dispose so the native value is not deleted and the caller gets a
  /// pointer that is still usable.
  /// </summary>
  internal static HandleRef swigRelease(Duration_t obj) {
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
          fastddsPINVOKE.delete_Duration_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Duration_t() : this(fastddsPINVOKE.new_Duration_t__SWIG_0(), true) {
  }

  /// <summary>
  /// sec and nsec pass straight to the native constructor with no range check here.
  /// </summary>
  public Duration_t(int sec, uint nsec) : this(fastddsPINVOKE.new_Duration_t__SWIG_1(sec, nsec), true) {
  }

}

}
