/*
 * Wraps a native read-only iterator over a property list; __ref__ exposes the property at its
 * position. It has no base class, so it holds its own ownership flag and implements the dispose
 * pattern itself, with a finalizer as fallback.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterPropertyList_t_const_iterator : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ParameterPropertyList_t_const_iterator(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterPropertyList_t_const_iterator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterPropertyList_t_const_iterator obj) {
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
  /// Runs only if Dispose() was not called, and frees the native iterator through Dispose(false).
  /// </summary>
  ~ParameterPropertyList_t_const_iterator() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // Suppressing finalization after an explicit dispose avoids a second, no-op Dispose call from
    // the finalizer.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParameterPropertyList_t_const_iterator(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ParameterPropertyList_t_const_iterator(SWIGTYPE_p_unsigned_char ptr) : this(fastddsPINVOKE.new_ParameterPropertyList_t_const_iterator(SWIGTYPE_p_unsigned_char.getCPtr(ptr)), true) {
  }

  public ParameterProperty_t __ref__() {
    // The property wrapper is created without ownership, so disposing it frees nothing.
    return new ParameterProperty_t(fastddsPINVOKE.ParameterPropertyList_t_const_iterator___ref__(swigCPtr), false);
  }

}

}
