/*
 * Exposes a native type-consistency enforcement policy to managed code: an enumerated kind plus
 * five boolean flags. Each property reads or writes the native field on every access, and the
 * wrapper caches none of them. Construction either creates an owned native object or adopts an
 * existing pointer. Dispose deletes that object only when it is owned, then hands off to the base
 * class.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TypeConsistencyEnforcementQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  internal TypeConsistencyEnforcementQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TypeConsistencyEnforcementQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TypeConsistencyEnforcementQosPolicy obj) {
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

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is cleared before the delete call, so a second Dispose sees the flag false
          // and skips the delete; the handle is zeroed in any case, so later checks see
          // IntPtr.Zero.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TypeConsistencyEnforcementQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public TypeConsistencyKind m_kind {
    set {
      // The setter casts the enum to ushort and the getter casts the ushort back. A native value
      // with no named member comes back as an unnamed enum value; C# enum casts do not throw.
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_kind_set(swigCPtr, (ushort)value);
    } 
    get {
      return (TypeConsistencyKind)fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_kind_get(swigCPtr);
    } 
  }

  public bool m_ignore_sequence_bounds {
    set {
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_get(swigCPtr);
    } 
  }

  public bool m_ignore_string_bounds {
    set {
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_get(swigCPtr);
    } 
  }

  public bool m_ignore_member_names {
    set {
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_get(swigCPtr);
    } 
  }

  public bool m_prevent_type_widening {
    set {
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_get(swigCPtr);
    } 
  }

  public bool m_force_type_validation {
    set {
      fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_force_type_validation_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_m_force_type_validation_get(swigCPtr);
    } 
  }

  public TypeConsistencyEnforcementQosPolicy() : this(fastddsPINVOKE.new_TypeConsistencyEnforcementQosPolicy(), true) {
  }

  /// <summary>
  /// clear is delegated entirely to the native object; the managed wrapper holds no copy of the
  /// fields, so nothing here needs resetting.
  /// </summary>
  public virtual void clear() {
    fastddsPINVOKE.TypeConsistencyEnforcementQosPolicy_clear(swigCPtr);
  }

}

}
