/*
 * Wraps a native key parameter so .NET code can create it, read or replace its instance handle,
 * and free it. Each member forwards the pointer in swigCPtr to a fastddsPINVOKE call. Public
 * constructors own what they create, and Dispose or swigRelease ends that ownership.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterKey_t : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the pointer upcast to its own type, while this class keeps the original
  /// pointer for its own native calls.
  /// </summary>
  internal ParameterKey_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterKey_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterKey_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterKey_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership first makes Dispose skip the native delete but still zero the handle,
      // so the caller of swigRelease now owns the native object.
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
          fastddsPINVOKE.delete_ParameterKey_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public InstanceHandle_t key {
    set {
      fastddsPINVOKE.ParameterKey_t_key_set(swigCPtr, InstanceHandle_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterKey_t_key_get(swigCPtr);
      // The wrapper is built with ownership false, so disposing it frees nothing; a zero pointer
      // yields null.
      return (cPtr == IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
    } 
  }

  public ParameterKey_t() : this(fastddsPINVOKE.new_ParameterKey_t__SWIG_0(), true) {
  }

  public ParameterKey_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterKey_t__SWIG_1((ushort)pid, in_length), true) {
  }

  public ParameterKey_t(ParameterId_t pid, ushort in_length, InstanceHandle_t ke) : this(fastddsPINVOKE.new_ParameterKey_t__SWIG_2((ushort)pid, in_length, InstanceHandle_t.getCPtr(ke)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
