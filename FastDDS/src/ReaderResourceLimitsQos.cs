/*
 * Wraps a native reader resource-limits object, using the same owned-handle and dispose scheme as
 * the other wrappers here. Three properties expose container allocation settings as
 * ResourceLimitedContainerConfig wrappers, built fresh on each read without ownership. One more
 * property passes an int limit by value. clear() acts on the native object in place.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ReaderResourceLimitsQos : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ReaderResourceLimitsQos(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ReaderResourceLimitsQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ReaderResourceLimitsQos obj) {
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

  ~ReaderResourceLimitsQos() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native object only if this wrapper owns it, then zeroes the handle so that
  /// repeated calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ReaderResourceLimitsQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ReaderResourceLimitsQos() : this(fastddsPINVOKE.new_ReaderResourceLimitsQos(), true) {
  }

  /// <summary>
  /// Resets the native object through one native call. No pending-exception check follows it.
  /// </summary>
  public void clear() {
    fastddsPINVOKE.ReaderResourceLimitsQos_clear(swigCPtr);
  }

  /// <summary>
  /// The getter returns a new non-owning wrapper on each read, or null for a zero pointer. The
  /// setter sends value's handle, with null sent as a zero handle. The next two properties work the
  /// same way.
  /// </summary>
  public ResourceLimitedContainerConfig matched_publisher_allocation {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderResourceLimitsQos_matched_publisher_allocation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderResourceLimitsQos_matched_publisher_allocation_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
    } 
  }

  public ResourceLimitedContainerConfig sample_infos_allocation {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderResourceLimitsQos_sample_infos_allocation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderResourceLimitsQos_sample_infos_allocation_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
    } 
  }

  public ResourceLimitedContainerConfig outstanding_reads_allocation {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderResourceLimitsQos_outstanding_reads_allocation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderResourceLimitsQos_outstanding_reads_allocation_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
    } 
  }

  /// <summary>
  /// A plain int read and written straight through to native code. Nothing is cached here and no
  /// range check is made.
  /// </summary>
  public int max_samples_per_read {
    get {
      return fastddsPINVOKE.ReaderResourceLimitsQos_max_samples_per_read_get(swigCPtr);
    } 
    set {
      fastddsPINVOKE.ReaderResourceLimitsQos_max_samples_per_read_set(swigCPtr, value);
    } 
  }

}

}
