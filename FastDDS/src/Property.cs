/*
 * Wraps a native name/value pair with a propagate flag. Construction offers plain string overloads
 * and overloads that take string wrappers, and each one checks for a native error right after
 * building the object. The setters take managed values, but the getters return non-owning wrappers
 * around native data rather than managed copies.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class Property : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Property(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Property obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Property obj) {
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

  ~Property() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_Property(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public Property() : this(fastddsPINVOKE.new_Property__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies from another Property through native code; a null argument becomes a zero handle.
  /// </summary>
  public Property(Property property) : this(fastddsPINVOKE.new_Property__SWIG_1(Property.getCPtr(property)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public Property(string name, string value, bool propagate) : this(fastddsPINVOKE.new_Property__SWIG_2(name, value, propagate), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This two-argument form leaves the propagate value to native code.
  /// </summary>
  public Property(string name, string value) : this(fastddsPINVOKE.new_Property__SWIG_3(name, value), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unlike the string overloads, name and value go through SWIGTYPE_p_std__string.swigRelease
  /// instead of getCPtr before the native call.
  /// </summary>
  public Property(SWIGTYPE_p_std__string name, SWIGTYPE_p_std__string value, bool propagate) : this(fastddsPINVOKE.new_Property__SWIG_4(SWIGTYPE_p_std__string.swigRelease(name), SWIGTYPE_p_std__string.swigRelease(value), propagate), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public Property(SWIGTYPE_p_std__string name, SWIGTYPE_p_std__string value) : this(fastddsPINVOKE.new_Property__SWIG_5(SWIGTYPE_p_std__string.swigRelease(name), SWIGTYPE_p_std__string.swigRelease(value)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The setter and getter share a name and are told apart only by their argument count.
  /// </summary>
  public void name(string name) {
    fastddsPINVOKE.Property_name__SWIG_0(swigCPtr, name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public SWIGTYPE_p_std__string name() {
    // Ownership is false, so disposing the returned wrapper never frees native memory.
    SWIGTYPE_p_std__string ret = new SWIGTYPE_p_std__string(fastddsPINVOKE.Property_name__SWIG_1(swigCPtr), false);
    return ret;
  }

  public void value(string value) {
    fastddsPINVOKE.Property_value__SWIG_0(swigCPtr, value);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public SWIGTYPE_p_std__string value() {
    SWIGTYPE_p_std__string ret = new SWIGTYPE_p_std__string(fastddsPINVOKE.Property_value__SWIG_1(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Unlike the name and value setters, this setter has no pending-exception check after it.
  /// </summary>
  public void propagate(bool propagate) {
    fastddsPINVOKE.Property_propagate__SWIG_0(swigCPtr, propagate);
  }

  /// <summary>
  /// Returns a pointer wrapper rather than a bool, so the flag has to be read through that wrapper.
  /// </summary>
  public SWIGTYPE_p_bool propagate() {
    SWIGTYPE_p_bool ret = new SWIGTYPE_p_bool(fastddsPINVOKE.Property_propagate__SWIG_1(swigCPtr), false);
    return ret;
  }

}

}
