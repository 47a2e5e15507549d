/*
 * Wraps a native matched-status record whose four integer counters are read and written one at a
 * time through fastddsPINVOKE calls on a single stored handle. The public constructor creates and
 * owns a native instance, while the internal one wraps an existing pointer with whatever ownership
 * it is given. Dispose deletes the record only when owned, then zeroes the handle so later calls
 * are no-ops.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class MatchedStatus : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal MatchedStatus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MatchedStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the handle and detaches this wrapper without deleting the native record. A non-owning
  /// wrapper throws, and null yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(MatchedStatus obj) {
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

  ~MatchedStatus() {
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
          fastddsPINVOKE.delete_MatchedStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates the native record and marks this wrapper as its owner, so Dispose or the finalizer
  /// deletes it.
  /// </summary>
  public MatchedStatus() : this(fastddsPINVOKE.new_MatchedStatus(), true) {
  }

  /// <summary>
  /// Each get and set is a separate native call on the current handle, and nothing is cached in
  /// managed memory.
  /// </summary>
  public int total_count {
    set {
      fastddsPINVOKE.MatchedStatus_total_count_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.MatchedStatus_total_count_get(swigCPtr);
      return ret;
    } 
  }

  public int total_count_change {
    set {
      fastddsPINVOKE.MatchedStatus_total_count_change_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.MatchedStatus_total_count_change_get(swigCPtr);
      return ret;
    } 
  }

  public int current_count {
    set {
      fastddsPINVOKE.MatchedStatus_current_count_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.MatchedStatus_current_count_get(swigCPtr);
      return ret;
    } 
  }

  public int current_count_change {
    set {
      fastddsPINVOKE.MatchedStatus_current_count_change_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.MatchedStatus_current_count_change_get(swigCPtr);
      return ret;
    } 
  }

}

}
