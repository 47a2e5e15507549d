/*
 * Wraps a native locator held by pointer, so managed code can create, copy and dispose it and read
 * or write its kind, port and address through fastddsPINVOKE calls. Each public constructor takes
 * ownership of the new native object. Dispose, whether called directly or from the finalizer,
 * deletes the object only while that ownership flag is set.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class Locator_t : IDisposable {
  /// <summary>
  /// Handle to the native object. It is replaced by a zero handle once disposed, which is how
  /// Dispose recognises a repeated call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; false for wrappers around borrowed
  /// pointers, such as the locator returned by the vector's data().
  /// </summary>
  protected bool swigCMemOwn;

  internal Locator_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Locator_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to a new owner. Ownership is cleared before Dispose, so the object is
  /// only detached and not deleted, and the original handle is returned; a wrapper built with
  /// cMemoryOwn false throws instead.
  /// </summary>
  internal static HandleRef swigRelease(Locator_t obj) {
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

  ~Locator_t() {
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
          fastddsPINVOKE.delete_Locator_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int kind {
    set {
      fastddsPINVOKE.Locator_t_kind_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.Locator_t_kind_get(swigCPtr);
      return ret;
    } 
  }

  public uint port {
    set {
      fastddsPINVOKE.Locator_t_port_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.Locator_t_port_get(swigCPtr);
      return ret;
    } 
  }

  public SWIGTYPE_p_unsigned_char address {
    set {
      fastddsPINVOKE.Locator_t_address_set(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.Locator_t_address_get(swigCPtr);
      // The address wrapper is created with ownership false, so disposing it never deletes memory
      // belonging to this locator.
      SWIGTYPE_p_unsigned_char ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
      return ret;
    } 
  }

  public Locator_t() : this(fastddsPINVOKE.new_Locator_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Builds an owned native locator from loc, with null passed as a zero pointer, and rethrows any
  /// exception the native call left pending.
  /// </summary>
  public Locator_t(Locator_t loc) : this(fastddsPINVOKE.new_Locator_t__SWIG_1(Locator_t.getCPtr(loc)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public Locator_t(uint portin) : this(fastddsPINVOKE.new_Locator_t__SWIG_2(portin), true) {
  }

  public Locator_t(int kindin, uint portin) : this(fastddsPINVOKE.new_Locator_t__SWIG_3(kindin, portin), true) {
  }

  public bool set_address(Locator_t other) {
    bool ret = fastddsPINVOKE.Locator_t_set_address(swigCPtr, Locator_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public byte get_address(ushort field) {
    byte ret = fastddsPINVOKE.Locator_t_get_address(swigCPtr, field);
    return ret;
  }

  public void set_Invalid_Address() {
    fastddsPINVOKE.Locator_t_set_Invalid_Address(swigCPtr);
  }

}

}
