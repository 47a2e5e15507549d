/*
 * Wraps a native object that holds two reader delay values, each exposed as a Time_t. Reads return
 * fresh Time_t wrappers built without ownership, and writes pass the given Time_t's handle to
 * native code. Ownership and disposal follow the same flag-and-handle pattern as the sibling
 * wrappers.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ReaderTimes : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ReaderTimes(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ReaderTimes obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ReaderTimes obj) {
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

  ~ReaderTimes() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The zero-handle check makes a second Dispose a no-op. Only an owning wrapper reaches the
  /// native delete.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ReaderTimes(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each read builds a new Time_t that is constructed with ownership false. The setter sends a
  /// null value as a zero handle.
  /// </summary>
  public Time_t initial_acknack_delay {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderTimes_initial_acknack_delay_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderTimes_initial_acknack_delay_set(swigCPtr, Time_t.getCPtr(value));
    } 
  }

  public Time_t heartbeat_response_delay {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderTimes_heartbeat_response_delay_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderTimes_heartbeat_response_delay_set(swigCPtr, Time_t.getCPtr(value));
    } 
  }

  /// <summary>
  /// Creates a fresh native object and owns it.
  /// </summary>
  public ReaderTimes() : this(fastddsPINVOKE.new_ReaderTimes(), true) {
  }

}

}
