/*
 * Wraps a native network configuration set parameter holding one unsigned 32-bit value, exposed
 * through netconfigSet. Neither constructor takes that value, so it is assigned afterwards through
 * the property setter. Both public constructors own the native object they allocate.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterNetworkConfigSet_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterNetworkConfigSet_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterNetworkConfigSet_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterNetworkConfigSet_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns a zero handle for null input instead of throwing.
  /// </summary>
  internal static HandleRef swigRelease(ParameterNetworkConfigSet_t obj) {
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
          fastddsPINVOKE.delete_ParameterNetworkConfigSet_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The value is a plain uint passed by value in both directions, so there is no null case as with
  /// wrapper-typed properties.
  /// </summary>
  public uint netconfigSet {
    set {
      fastddsPINVOKE.ParameterNetworkConfigSet_t_netconfigSet_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.ParameterNetworkConfigSet_t_netconfigSet_get(swigCPtr);
      return ret;
    } 
  }

  public ParameterNetworkConfigSet_t() : this(fastddsPINVOKE.new_ParameterNetworkConfigSet_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The id is cast to its underlying ushort for the native call; in_length is passed unchanged.
  /// </summary>
  public ParameterNetworkConfigSet_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterNetworkConfigSet_t__SWIG_1((ushort)pid, in_length), true) {
  }

}

}
