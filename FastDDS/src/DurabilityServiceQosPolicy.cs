/*
 * Wraps a native durability-service QoS object in a .NET class that keeps the raw pointer in a
 * HandleRef and forwards clear() and every property get and set to fastddsPINVOKE functions.
 * Objects made with the public constructor own their native memory. Ownership can be handed off
 * through swigRelease.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class DurabilityServiceQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the pointer converted by DurabilityServiceQosPolicy_SWIGUpcast, while
  /// swigCPtr keeps the unconverted pointer used by every call in this class.
  /// </summary>
  internal DurabilityServiceQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DurabilityServiceQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DurabilityServiceQosPolicy obj) {
    // A null wrapper maps to a zero handle instead of dereferencing null.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(DurabilityServiceQosPolicy obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing the flag first makes Dispose skip delete_DurabilityServiceQosPolicy, so the
      // returned pointer stays usable by its new owner.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock and the zero-handle check mean repeated Dispose calls delete the native object at
    // most once.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DurabilityServiceQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DurabilityServiceQosPolicy() : this(fastddsPINVOKE.new_DurabilityServiceQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.DurabilityServiceQosPolicy_clear(swigCPtr);
  }

  public Time_t service_cleanup_delay {
    set {
      fastddsPINVOKE.DurabilityServiceQosPolicy_service_cleanup_delay_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DurabilityServiceQosPolicy_service_cleanup_delay_get(swigCPtr);
      // A zero pointer yields null; otherwise the wrapper is created with cMemoryOwn false.
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

  public HistoryQosPolicyKind history_kind {
    set {
      // The enum is narrowed to a byte for the native setter, and the getter casts the returned
      // value back to the enum.
      fastddsPINVOKE.DurabilityServiceQosPolicy_history_kind_set(swigCPtr, (byte)value);
    } 
    get {
      return (HistoryQosPolicyKind)fastddsPINVOKE.DurabilityServiceQosPolicy_history_kind_get(swigCPtr);
    } 
  }

  public int history_depth {
    set {
      fastddsPINVOKE.DurabilityServiceQosPolicy_history_depth_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.DurabilityServiceQosPolicy_history_depth_get(swigCPtr);
    } 
  }

  public int max_samples {
    set {
      fastddsPINVOKE.DurabilityServiceQosPolicy_max_samples_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.DurabilityServiceQosPolicy_max_samples_get(swigCPtr);
    } 
  }

  public int max_instances {
    set {
      fastddsPINVOKE.DurabilityServiceQosPolicy_max_instances_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.DurabilityServiceQosPolicy_max_instances_get(swigCPtr);
    } 
  }

  public int max_samples_per_instance {
    set {
      fastddsPINVOKE.DurabilityServiceQosPolicy_max_samples_per_instance_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.DurabilityServiceQosPolicy_max_samples_per_instance_get(swigCPtr);
    } 
  }

}

}
