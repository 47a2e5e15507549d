/*
 * Wraps a native nullopt_t by pointer, with the same ownership scheme as the other wrappers: the
 * public constructor creates and owns the object, and Dispose deletes it at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class nullopt_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal nullopt_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(nullopt_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(nullopt_t obj) {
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

  ~nullopt_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// A repeated Dispose sees the zero handle and returns without another delete.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_nullopt_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The int argument goes straight to new_nullopt_t, and no pending-exception check follows the
  /// call.
  /// </summary>
  public nullopt_t(int arg0) : this(fastddsPINVOKE.new_nullopt_t(arg0), true) {
  }

}

}
