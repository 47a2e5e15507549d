/*
 * Wraps a native object that is reached only through the pointer held in swigCPtr, and exposes two
 * settable native members. The public constructor allocates the native object and marks it as
 * owned. Dispose or the finalizer passes it to fastddsPINVOKE.delete_PDPFactory, but only while
 * swigCMemOwn is true. swigRelease lets other wrapper code take the pointer over without that
 * delete happening.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class PDPFactory : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper from being collected while a platform invoke call that uses the
  /// pointer is still running.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must free the native object; false when the pointer is borrowed.
  /// </summary>
  protected bool swigCMemOwn;

  internal PDPFactory(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PDPFactory obj) {
    // Null maps to a zero handle, so callers can pass a null wrapper straight to native calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership: clearing swigCMemOwn before Dispose means the native object is not
  /// deleted, only this wrapper's handle is zeroed, and the old handle goes to the new owner. It
  /// throws if this wrapper never owned the memory.
  /// </summary>
  internal static HandleRef swigRelease(PDPFactory obj) {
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

  ~PDPFactory() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps an explicit Dispose and the finalizer thread from both freeing the same
    // pointer.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete call, so a repeated Dispose cannot delete twice.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PDPFactory(swigCPtr);
        }
        // Zeroing the handle makes every later Dispose skip the whole block.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SWIGTYPE_p_f_p_eprosima__fastdds__rtps__BuiltinProtocols__p_eprosima__fastdds__rtps__PDP CreatePDPInstance {
    set {
      fastddsPINVOKE.PDPFactory_CreatePDPInstance_set(swigCPtr, SWIGTYPE_p_f_p_eprosima__fastdds__rtps__BuiltinProtocols__p_eprosima__fastdds__rtps__PDP.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PDPFactory_CreatePDPInstance_get(swigCPtr);
      // A zero pointer gives null; otherwise the wrapper is built with ownership false, so
      // disposing it never frees the native value.
      SWIGTYPE_p_f_p_eprosima__fastdds__rtps__BuiltinProtocols__p_eprosima__fastdds__rtps__PDP ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_f_p_eprosima__fastdds__rtps__BuiltinProtocols__p_eprosima__fastdds__rtps__PDP(cPtr, false);
      return ret;
    } 
  }

  public SWIGTYPE_p_f_p_eprosima__fastdds__rtps__PDP__void ReleasePDPInstance {
    set {
      fastddsPINVOKE.PDPFactory_ReleasePDPInstance_set(swigCPtr, SWIGTYPE_p_f_p_eprosima__fastdds__rtps__PDP__void.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PDPFactory_ReleasePDPInstance_get(swigCPtr);
      SWIGTYPE_p_f_p_eprosima__fastdds__rtps__PDP__void ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_f_p_eprosima__fastdds__rtps__PDP__void(cPtr, false);
      return ret;
    } 
  }

  public PDPFactory() : this(fastddsPINVOKE.new_PDPFactory(), true) {
  }

}

}
