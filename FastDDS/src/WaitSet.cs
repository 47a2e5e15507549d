/*
 * Wraps a native WaitSet behind an owned or borrowed handle. attach_condition, detach_condition,
 * wait and get_conditions each pass the handle of their Condition, ConditionSeq or Time_t argument
 * to fastddsPINVOKE. Each returns the native int result unchanged, after rethrowing any exception
 * the native call left pending. Disposal follows the same ownership flag as the other wrappers.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class WaitSet : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal WaitSet(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WaitSet obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WaitSet obj) {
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

  ~WaitSet() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native WaitSet only while this wrapper owns it, then zeroes the handle so later
  /// calls to Dispose do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_WaitSet(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public WaitSet() : this(fastddsPINVOKE.new_WaitSet(), true) {
  }

  /// <summary>
  /// A null cond is passed as a zero handle through Condition.getCPtr; what happens then is decided
  /// on the native side.
  /// </summary>
  public int attach_condition(Condition cond) {
    int ret = fastddsPINVOKE.WaitSet_attach_condition(swigCPtr, Condition.getCPtr(cond));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int detach_condition(Condition cond) {
    int ret = fastddsPINVOKE.WaitSet_detach_condition(swigCPtr, Condition.getCPtr(cond));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes both argument handles to the native wait and returns its int as is. The
  /// pending-exception check runs before the result is returned.
  /// </summary>
  public int wait(ConditionSeq active_conditions, Time_t timeout) {
    int ret = fastddsPINVOKE.WaitSet_wait(swigCPtr, ConditionSeq.getCPtr(active_conditions), Time_t.getCPtr(timeout));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_conditions(ConditionSeq attached_conditions) {
    int ret = fastddsPINVOKE.WaitSet_get_conditions(swigCPtr, ConditionSeq.getCPtr(attached_conditions));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
