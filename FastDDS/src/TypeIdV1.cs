/*
 * Wraps a native holder of a type identifier. The m_type_identifier property and get() both return
 * wrappers that do not own the native identifier, while the setter passes the given wrapper's
 * pointer, with null sent as a zero handle. Three public constructors create owned objects: empty,
 * copied from another TypeIdV1, or built from an identifier. The last two rethrow any exception
 * the native call left pending.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TypeIdV1 : Parameter_t {
  private HandleRef swigCPtr;

  internal TypeIdV1(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TypeIdV1_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TypeIdV1 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TypeIdV1 obj) {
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
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TypeIdV1(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier m_type_identifier {
    set {
      fastddsPINVOKE.TypeIdV1_m_type_identifier_set(swigCPtr, SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.TypeIdV1_m_type_identifier_get(swigCPtr);
      // A zero pointer maps to null. Otherwise the wrapper is created with ownership false, so
      // disposing it never deletes the identifier held by this object.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier(cPtr, false);
    } 
  }

  public TypeIdV1() : this(fastddsPINVOKE.new_TypeIdV1__SWIG_0(), true) {
  }

  public TypeIdV1(TypeIdV1 type) : this(fastddsPINVOKE.new_TypeIdV1__SWIG_1(TypeIdV1.getCPtr(type)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TypeIdV1(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier identifier) : this(fastddsPINVOKE.new_TypeIdV1__SWIG_2(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier.getCPtr(identifier)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void clear() {
    fastddsPINVOKE.TypeIdV1_clear(swigCPtr);
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier get() {
    // Unlike the property getter, get() does not test for a zero pointer, so it always returns a
    // wrapper, also without ownership, even around IntPtr.Zero.
    return new SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifier(fastddsPINVOKE.TypeIdV1_get(swigCPtr), false);
  }

}

}
