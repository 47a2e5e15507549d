/*
 * Wraps a native pair of unsigned limits, one for unicast and one for multicast locators. Both
 * properties call native code on every get and set, so no value is cached here. The usual
 * ownership flag decides whether Dispose deletes the native object, and the handle is zeroed
 * afterwards.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class RemoteLocatorsAllocationAttributes : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal RemoteLocatorsAllocationAttributes(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(RemoteLocatorsAllocationAttributes obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws when ownership is not held. Otherwise it gives up ownership, disposes the wrapper
  /// without deleting, and returns the handle captured beforehand.
  /// </summary>
  internal static HandleRef swigRelease(RemoteLocatorsAllocationAttributes obj) {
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

  ~RemoteLocatorsAllocationAttributes() {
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
          fastddsPINVOKE.delete_RemoteLocatorsAllocationAttributes(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Unsigned, so a negative count cannot be expressed. Values pass through unchanged to and from
  /// native code.
  /// </summary>
  public uint max_unicast_locators {
    get {
      return fastddsPINVOKE.RemoteLocatorsAllocationAttributes_max_unicast_locators_get(swigCPtr);
    } 
    set {
      fastddsPINVOKE.RemoteLocatorsAllocationAttributes_max_unicast_locators_set(swigCPtr, value);
    } 
  }

  public uint max_multicast_locators {
    get {
      return fastddsPINVOKE.RemoteLocatorsAllocationAttributes_max_multicast_locators_get(swigCPtr);
    } 
    set {
      fastddsPINVOKE.RemoteLocatorsAllocationAttributes_max_multicast_locators_set(swigCPtr, value);
    } 
  }

  /// <summary>
  /// Creates a fresh native object and owns it.
  /// </summary>
  public RemoteLocatorsAllocationAttributes() : this(fastddsPINVOKE.new_RemoteLocatorsAllocationAttributes(), true) {
  }

}

}
