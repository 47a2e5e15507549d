/*
 * Wraps a native port parameter whose single value is an unsigned 32-bit port, read and written
 * through port. Three public constructors allocate the native object and own it: empty, with an id
 * and length, or with an id, length and port value. Dispose frees it once and zeroes the handle.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterPort_t : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The ownership flag read later is inherited from Parameter_t, which receives cMemoryOwn here.
  /// </summary>
  internal ParameterPort_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterPort_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterPort_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterPort_t obj) {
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
          fastddsPINVOKE.delete_ParameterPort_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public uint port {
    set {
      fastddsPINVOKE.ParameterPort_t_port_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.ParameterPort_t_port_get(swigCPtr);
      return ret;
    } 
  }

  public ParameterPort_t() : this(fastddsPINVOKE.new_ParameterPort_t__SWIG_0(), true) {
  }

  public ParameterPort_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterPort_t__SWIG_1((ushort)pid, in_length), true) {
  }

  /// <summary>
  /// The port is passed by value, and no pending native exception is checked after this call.
  /// </summary>
  public ParameterPort_t(ParameterId_t pid, ushort in_length, uint po) : this(fastddsPINVOKE.new_ParameterPort_t__SWIG_2((ushort)pid, in_length, po), true) {
  }

}

}
