/*
 * Wraps a native transport-priority policy object so managed code can read and write its unsigned
 * value and reset it with clear. The public constructor creates and owns a new native object. The
 * internal one adopts an existing pointer, owned or not. The base class gets the upcast pointer,
 * while this class keeps the derived pointer for its own calls. Dispose deletes the native object
 * once, and only when this wrapper owns it.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TransportPriorityQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  internal TransportPriorityQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TransportPriorityQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TransportPriorityQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TransportPriorityQosPolicy obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // The flag is cleared before Dispose, so Dispose zeroes the handle without deleting the
      // native object; the pointer captured above is returned to its new owner.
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
          fastddsPINVOKE.delete_TransportPriorityQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public uint value {
    set {
      fastddsPINVOKE.TransportPriorityQosPolicy_value_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.TransportPriorityQosPolicy_value_get(swigCPtr);
    } 
  }

  public TransportPriorityQosPolicy() : this(fastddsPINVOKE.new_TransportPriorityQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.TransportPriorityQosPolicy_clear(swigCPtr);
  }

}

}
