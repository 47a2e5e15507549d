/*
 * Exposes a native history QoS policy as a Parameter_t subclass, with kind and depth read and
 * written straight through native calls on each access.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class HistoryQosPolicy : Parameter_t {
  /// <summary>
  /// Handle to the derived native object; the base class keeps its own handle, built from the
  /// upcast pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by HistoryQosPolicy_SWIGUpcast, while this class keeps
  /// the original pointer for its own calls.
  /// </summary>
  internal HistoryQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.HistoryQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(HistoryQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(HistoryQosPolicy obj) {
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
  /// Deletes through the derived native delete call and clears the inherited ownership flag first.
  /// base.Dispose, called last, then sees the flag already false.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_HistoryQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public HistoryQosPolicy() : this(fastddsPINVOKE.new_HistoryQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.HistoryQosPolicy_clear(swigCPtr);
  }

  public HistoryQosPolicyKind kind {
    set {
      // The enum is narrowed to a byte for the native call and cast back to the enum on read.
      fastddsPINVOKE.HistoryQosPolicy_kind_set(swigCPtr, (byte)value);
    } 
    get {
      return (HistoryQosPolicyKind)fastddsPINVOKE.HistoryQosPolicy_kind_get(swigCPtr);
    } 
  }

  public int depth {
    set {
      fastddsPINVOKE.HistoryQosPolicy_depth_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.HistoryQosPolicy_depth_get(swigCPtr);
    } 
  }

}

}
