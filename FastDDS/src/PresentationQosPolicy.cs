/*
 * Wraps a native presentation policy that also acts as a Parameter_t, holding an access scope and
 * two flags. Each property goes straight to its native field. clear is virtual and delegates to
 * native code. Dispose frees the object through this class's own delete entry point and then hands
 * off to the base class.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class PresentationQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The same split as the other derived wrappers: an upcast pointer for the base class and the
  /// original pointer for this class.
  /// </summary>
  internal PresentationQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.PresentationQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PresentationQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PresentationQosPolicy obj) {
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
          // The flag is cleared first, so the base class does not see owned memory.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PresentationQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PresentationQosPolicy() : this(fastddsPINVOKE.new_PresentationQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.PresentationQosPolicy_clear(swigCPtr);
  }

  public PresentationQosPolicyAccessScopeKind access_scope {
    set {
      // The enum is narrowed to a byte for the native field. On read the stored byte is cast back,
      // so a byte with no matching enum member still comes back as an unnamed enum value.
      fastddsPINVOKE.PresentationQosPolicy_access_scope_set(swigCPtr, (byte)value);
    } 
    get {
      PresentationQosPolicyAccessScopeKind ret = (PresentationQosPolicyAccessScopeKind)fastddsPINVOKE.PresentationQosPolicy_access_scope_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Both flags are stored natively and read fresh on every access.
  /// </summary>
  public bool coherent_access {
    set {
      fastddsPINVOKE.PresentationQosPolicy_coherent_access_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.PresentationQosPolicy_coherent_access_get(swigCPtr);
      return ret;
    } 
  }

  public bool ordered_access {
    set {
      fastddsPINVOKE.PresentationQosPolicy_ordered_access_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.PresentationQosPolicy_ordered_access_get(swigCPtr);
      return ret;
    } 
  }

}

}
