/*
 * Wraps a native matched-status object for a publication, builds on MatchedStatus and adds the
 * last subscription handle. The base class gets an upcast pointer while this class keeps its own
 * pointer for its type-specific calls. Dispose deletes through this type's native delete and then
 * hands off to the base.
 */
namespace FastDDS
{

using System;
using System.Runtime.InteropServices;

public class PublicationMatchedStatus : MatchedStatus {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer returned by PublicationMatchedStatus_SWIGUpcast, while swigCPtr
  /// here stores cPtr unchanged.
  /// </summary>
  internal PublicationMatchedStatus(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.PublicationMatchedStatus_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PublicationMatchedStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PublicationMatchedStatus obj) {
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
  /// swigCMemOwn is cleared before base.Dispose runs, so the base sees the object as not owned.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PublicationMatchedStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public InstanceHandle_t last_subscription_handle {
    set {
      fastddsPINVOKE.PublicationMatchedStatus_last_subscription_handle_set(swigCPtr, InstanceHandle_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationMatchedStatus_last_subscription_handle_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
    } 
  }

  public PublicationMatchedStatus() : this(fastddsPINVOKE.new_PublicationMatchedStatus(), true) {
  }

}

}
