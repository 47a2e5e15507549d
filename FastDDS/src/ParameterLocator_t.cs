/*
 * Wraps a native locator parameter: constructors create it through fastddsPINVOKE, the locator
 * property reads or replaces its locator, and Dispose deletes it. The wrapper keeps the pointer to
 * this derived type in swigCPtr and hands the upcast pointer to Parameter_t, so both layers
 * release their handles when disposed.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterLocator_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterLocator_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterLocator_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterLocator_t obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterLocator_t obj) {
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
      if(swigCPtr.Handle != IntPtr.Zero) {
        // The flag is cleared before the delete call, so a second Dispose cannot delete the same
        // native object twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParameterLocator_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // The base dispose runs even when this handle was already zero.
      base.Dispose(disposing);
    }
  }

  public Locator_t locator {
    set {
      fastddsPINVOKE.ParameterLocator_t_locator_set(swigCPtr, Locator_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterLocator_t_locator_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Locator_t(cPtr, false);
    } 
  }

  public ParameterLocator_t() : this(fastddsPINVOKE.new_ParameterLocator_t__SWIG_0(), true) {
  }

  public ParameterLocator_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterLocator_t__SWIG_1((ushort)pid, in_length), true) {
  }

  public ParameterLocator_t(ParameterId_t pid, ushort in_length, Locator_t loc) : this(fastddsPINVOKE.new_ParameterLocator_t__SWIG_2((ushort)pid, in_length, Locator_t.getCPtr(loc)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
