/*
 * Wraps a native reliability policy that is also a Parameter_t. The base class receives the
 * pointer converted by ReliabilityQosPolicy_SWIGUpcast, while this class keeps the original
 * pointer for its own calls. The kind is exchanged with native code as a byte and cast back to
 * ReliabilityQosPolicyKind. max_blocking_time is reached through a Time_t built without ownership.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ReliabilityQosPolicy : Parameter_t {
  /// <summary>
  /// Pointer to the derived native object. It is kept apart from the base-class handle, which holds
  /// the upcast pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The same ownership flag goes to the base constructor, so this class and Parameter_t share one
  /// swigCMemOwn.
  /// </summary>
  internal ReliabilityQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ReliabilityQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ReliabilityQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new HandleRef swigRelease(ReliabilityQosPolicy obj) {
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
  /// swigCMemOwn is inherited, so clearing it here before the native delete means it is already
  /// false when base.Dispose runs. The delete happens through the derived type.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ReliabilityQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ReliabilityQosPolicy() : this(fastddsPINVOKE.new_ReliabilityQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.ReliabilityQosPolicy_clear(swigCPtr);
  }

  public ReliabilityQosPolicyKind kind {
    set {
      // Sent to native code as a byte. The getter casts the returned byte back to the enum without
      // checking it.
      fastddsPINVOKE.ReliabilityQosPolicy_kind_set(swigCPtr, (byte)value);
    } 
    get {
      return (ReliabilityQosPolicyKind)fastddsPINVOKE.ReliabilityQosPolicy_kind_get(swigCPtr);
    } 
  }

  public Time_t max_blocking_time {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReliabilityQosPolicy_max_blocking_time_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReliabilityQosPolicy_max_blocking_time_set(swigCPtr, Time_t.getCPtr(value));
    } 
  }

}

}
