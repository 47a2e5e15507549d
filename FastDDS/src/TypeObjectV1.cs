/*
 * Wraps a native holder of a type object. The m_type_object property and get() return wrappers
 * that do not own the native type object, so disposing them leaves it in place. The setter
 * forwards the given wrapper's pointer, with null sent as a zero handle. Owned instances come from
 * three constructors: empty, a copy of another TypeObjectV1, or built from a type object. The last
 * two rethrow any exception the native call left pending.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TypeObjectV1 : Parameter_t {
  private HandleRef swigCPtr;

  internal TypeObjectV1(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TypeObjectV1_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TypeObjectV1 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TypeObjectV1 obj) {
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
          // Clearing ownership first means a repeated Dispose finds the flag false and never
          // deletes twice; the handle is zeroed either way.
          fastddsPINVOKE.delete_TypeObjectV1(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject m_type_object {
    set {
      fastddsPINVOKE.TypeObjectV1_m_type_object_set(swigCPtr, SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.TypeObjectV1_m_type_object_get(swigCPtr);
      // Only this getter maps a zero pointer to null; get() below wraps whatever pointer comes
      // back, without ownership.
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject(cPtr, false);
    } 
  }

  public TypeObjectV1() : this(fastddsPINVOKE.new_TypeObjectV1__SWIG_0(), true) {
  }

  public TypeObjectV1(TypeObjectV1 type) : this(fastddsPINVOKE.new_TypeObjectV1__SWIG_1(TypeObjectV1.getCPtr(type)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TypeObjectV1(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject type) : this(fastddsPINVOKE.new_TypeObjectV1__SWIG_2(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject.getCPtr(type)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void clear() {
    fastddsPINVOKE.TypeObjectV1_clear(swigCPtr);
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject get() {
    return new SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeObject(fastddsPINVOKE.TypeObjectV1_get(swigCPtr), false);
  }

}

}
