/*
 * Wraps a native VariableLengthDataLimits object and forwards its four uint limits to get and set
 * calls on fastddsPINVOKE, so no value is cached on the managed side. The swigCMemOwn flag decides
 * whether disposing the wrapper deletes the native object. The public constructor creates a native
 * object and owns it, while the internal constructor may wrap a pointer it does not own.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class VariableLengthDataLimits : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable for as long as a native call that uses the pointer is
  /// running; a zero handle marks the wrapper as disposed.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VariableLengthDataLimits(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VariableLengthDataLimits obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller. It throws if this wrapper does not own its memory, then clears
  /// the flag so that Dispose only zeroes the handle without deleting, and returns the handle it
  /// captured before that.
  /// </summary>
  internal static HandleRef swigRelease(VariableLengthDataLimits obj) {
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

  ~VariableLengthDataLimits() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Locking and checking for a zero handle make a second Dispose, or a finalizer run after
    // Dispose, do nothing; delete is reached only once and only for owned memory.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_VariableLengthDataLimits(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public uint max_properties {
    set {
      fastddsPINVOKE.VariableLengthDataLimits_max_properties_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.VariableLengthDataLimits_max_properties_get(swigCPtr);
      return ret;
    } 
  }

  public uint max_user_data {
    set {
      fastddsPINVOKE.VariableLengthDataLimits_max_user_data_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.VariableLengthDataLimits_max_user_data_get(swigCPtr);
      return ret;
    } 
  }

  public uint max_partitions {
    set {
      fastddsPINVOKE.VariableLengthDataLimits_max_partitions_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.VariableLengthDataLimits_max_partitions_get(swigCPtr);
      return ret;
    } 
  }

  public uint max_datasharing_domains {
    set {
      fastddsPINVOKE.VariableLengthDataLimits_max_datasharing_domains_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.VariableLengthDataLimits_max_datasharing_domains_get(swigCPtr);
      return ret;
    } 
  }

  public VariableLengthDataLimits() : this(fastddsPINVOKE.new_VariableLengthDataLimits(), true) {
  }

}

}
