/*
 * Wraps a native product version parameter whose version property reads or replaces a
 * ProductVersion_t. Constructors allocate the native object and own it. Dispose deletes it once
 * and zeroes the handle, after which further property calls pass a zero pointer.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterProductVersion_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterProductVersion_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterProductVersion_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterProductVersion_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterProductVersion_t obj) {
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
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParameterProductVersion_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ProductVersion_t version {
    set {
      // A null value passes a zero pointer to the native setter, since getCPtr maps null to a zero
      // handle.
      fastddsPINVOKE.ParameterProductVersion_t_version_set(swigCPtr, ProductVersion_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterProductVersion_t_version_get(swigCPtr);
      // Each get builds a new wrapper without ownership, so disposing it never deletes the native
      // version.
      return (cPtr == IntPtr.Zero) ? null : new ProductVersion_t(cPtr, false);
    } 
  }

  public ParameterProductVersion_t() : this(fastddsPINVOKE.new_ParameterProductVersion_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Neither constructor accepts an initial version; set it through the property afterwards.
  /// </summary>
  public ParameterProductVersion_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterProductVersion_t__SWIG_1((ushort)pid, in_length), true) {
  }

}

}
