/*
 * Owns or borrows a native object, depending on the flag given at construction, and exposes four
 * integer settings whose getters and setters each forward this object's handle to a native call.
 * Dispose, or the finalizer if Dispose is skipped, deletes the native object only while it is
 * owned, then zeroes the handle so any later cleanup does nothing. swigRelease hands the pointer
 * and its ownership to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class ThreadSettings : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True while this wrapper must delete the native object; it is cleared before deletion or
  /// release, so the delete happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal ThreadSettings(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ThreadSettings obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ThreadSettings obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      // The handle is captured before Dispose, which zeroes swigCPtr. Because the flag is cleared
      // first, Dispose drops the handle without deleting, so the returned pointer is still live
      // and the caller now owns it.
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~ThreadSettings() {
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
          fastddsPINVOKE.delete_ThreadSettings(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int scheduling_policy {
    set {
      fastddsPINVOKE.ThreadSettings_scheduling_policy_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.ThreadSettings_scheduling_policy_get(swigCPtr);
    } 
  }

  public int priority {
    set {
      fastddsPINVOKE.ThreadSettings_priority_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.ThreadSettings_priority_get(swigCPtr);
    } 
  }

  public ulong affinity {
    set {
      fastddsPINVOKE.ThreadSettings_affinity_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.ThreadSettings_affinity_get(swigCPtr);
    } 
  }

  public int stack_size {
    set {
      fastddsPINVOKE.ThreadSettings_stack_size_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.ThreadSettings_stack_size_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates a new native object and marks it owned, so Dispose or the finalizer will delete it.
  /// </summary>
  public ThreadSettings() : this(fastddsPINVOKE.new_ThreadSettings(), true) {
  }

}

}
