/*
 * Wraps a native parameter that carries a TypeInformation value together with an assigned flag.
 * The type_information property returns a non-owning TypeInformation over the embedded native
 * object, and writes by passing the given wrapper's pointer. assigned() reads the flag and
 * assigned(bool) writes it. Constructors create owned objects that are empty, copied from another
 * parameter, or built from a TypeInformation. The latter two rethrow any exception the native call
 * left pending.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TypeInformationParameter : Parameter_t {
  private HandleRef swigCPtr;

  internal TypeInformationParameter(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TypeInformationParameter_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TypeInformationParameter obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TypeInformationParameter obj) {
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
          fastddsPINVOKE.delete_TypeInformationParameter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public TypeInformation type_information {
    set {
      // A null value is sent as a zero handle through getCPtr; the native setter decides what that
      // means.
      fastddsPINVOKE.TypeInformationParameter_type_information_set(swigCPtr, TypeInformation.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.TypeInformationParameter_type_information_get(swigCPtr);
      // The returned wrapper is created without ownership, so its finalizer and Dispose leave the
      // native TypeInformation undeleted.
      return (cPtr == IntPtr.Zero) ? null : new TypeInformation(cPtr, false);
    } 
  }

  public TypeInformationParameter() : this(fastddsPINVOKE.new_TypeInformationParameter__SWIG_0(), true) {
  }

  public TypeInformationParameter(TypeInformationParameter type) : this(fastddsPINVOKE.new_TypeInformationParameter__SWIG_1(TypeInformationParameter.getCPtr(type)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TypeInformationParameter(TypeInformation info) : this(fastddsPINVOKE.new_TypeInformationParameter__SWIG_2(TypeInformation.getCPtr(info)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void clear() {
    fastddsPINVOKE.TypeInformationParameter_clear(swigCPtr);
  }

  public bool assigned() {
    return fastddsPINVOKE.TypeInformationParameter_assigned__SWIG_0(swigCPtr);
  }

  public void assigned(bool value) {
    fastddsPINVOKE.TypeInformationParameter_assigned__SWIG_1(swigCPtr, value);
  }

}

}
