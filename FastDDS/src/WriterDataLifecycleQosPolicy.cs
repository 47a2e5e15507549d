/*
 * Wraps a native WriterDataLifecycleQosPolicy with a single bool field,
 * autodispose_unregistered_instances, read and written through fastddsPINVOKE. The usual ownership
 * flag decides whether Dispose deletes the native object, and Equals defers the comparison to the
 * native side.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class WriterDataLifecycleQosPolicy : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal WriterDataLifecycleQosPolicy(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WriterDataLifecycleQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WriterDataLifecycleQosPolicy obj) {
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

  ~WriterDataLifecycleQosPolicy() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Runs under a lock and first checks for a zero handle, so a second Dispose or a later finalizer
  /// does nothing. Delete is called only for owned memory.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_WriterDataLifecycleQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public WriterDataLifecycleQosPolicy() : this(fastddsPINVOKE.new_WriterDataLifecycleQosPolicy(), true) {
  }

  public bool autodispose_unregistered_instances {
    set {
      fastddsPINVOKE.WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// A null s1 is passed as a zero handle through getCPtr. The comparison and its result are
  /// decided entirely by the native Equals call.
  /// </summary>
  public bool Equals(WriterDataLifecycleQosPolicy s1) {
    return fastddsPINVOKE.WriterDataLifecycleQosPolicy_Equals(swigCPtr, WriterDataLifecycleQosPolicy.getCPtr(s1));
  }

}

}
