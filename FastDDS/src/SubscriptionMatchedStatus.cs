/*
 * Wraps a native matched-status object that also has a MatchedStatus base part: the base receives
 * an upcast pointer while this class keeps the derived pointer. Disposal deletes through the
 * derived type before the base runs its own Dispose.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SubscriptionMatchedStatus : MatchedStatus {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the pointer returned by SubscriptionMatchedStatus_SWIGUpcast rather than cPtr,
  /// and both levels rely on the single inherited swigCMemOwn flag.
  /// </summary>
  internal SubscriptionMatchedStatus(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.SubscriptionMatchedStatus_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static new HandleRef getCPtr(SubscriptionMatchedStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal new static HandleRef swigRelease(SubscriptionMatchedStatus obj) {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_SubscriptionMatchedStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs after the derived delete, with swigCMemOwn already false if it had been set.
      base.Dispose(disposing);
    }
  }

  public InstanceHandle_t last_publication_handle {
    set {
      fastddsPINVOKE.SubscriptionMatchedStatus_last_publication_handle_set(swigCPtr, InstanceHandle_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionMatchedStatus_last_publication_handle_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
    } 
  }

  public SubscriptionMatchedStatus() : this(fastddsPINVOKE.new_SubscriptionMatchedStatus(), true) {
  }

}

}
