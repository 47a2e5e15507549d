/*
 * Wraps a native timestamp object held by pointer and exposes get/set pairs for seconds and
 * nanoseconds, each forwarding to a call on csharp_fastdds_idlPINVOKE. Each instance records
 * whether it owns the native memory. Dispose and the finalizer delete the native object only when
 * it is owned, then zero the handle. swigRelease hands the pointer to the caller by clearing
 * ownership before disposing, so the native object survives.
 */
namespace IDL.ALVETRO.Core {

using System;
using System.Runtime.InteropServices;

public class TimeStamp_t : global::System.IDisposable, FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TimeStamp_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper yields a zero handle instead of throwing, so native calls receive a null
  /// pointer.
  /// </summary>
  internal static HandleRef getCPtr(TimeStamp_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TimeStamp_t obj) {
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

  ~TimeStamp_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zeroed handle makes a second Dispose do nothing, and clearing the owner flag before
      // deleting guards against a double delete.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_TimeStamp_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public System.IntPtr GetHandle()
  {
    return swigCPtr.Handle;
  }
  public TimeStamp_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_TimeStamp_t__SWIG_0(), true) {
  }

  public TimeStamp_t(TimeStamp_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_TimeStamp_t__SWIG_1(TimeStamp_t.getCPtr(x)), true) {
    // An exception recorded during the native copy of x is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void sec(long _sec) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_TimeStamp_t_sec__SWIG_0(swigCPtr, _sec);
  }

  public long sec() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Core_TimeStamp_t_sec__SWIG_1(swigCPtr);
  }

  public void nanosec(int _nanosec) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_TimeStamp_t_nanosec__SWIG_0(swigCPtr, _nanosec);
  }

  public int nanosec() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Core_TimeStamp_t_nanosec__SWIG_1(swigCPtr);
  }

}

}
