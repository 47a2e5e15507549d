/*
 * Wraps a native destination order policy, forwarding clear and its kind value to fastddsPINVOKE
 * and managing the native object's lifetime through the inherited ownership flag.
 */
namespace FastDDS {

using global::System;
using global::System.Runtime.InteropServices;

public class DestinationOrderQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  internal DestinationOrderQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DestinationOrderQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DestinationOrderQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(DestinationOrderQosPolicy obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      // The handle is read before Dispose, because Dispose zeroes swigCPtr. Clearing swigCMemOwn
      // first makes Dispose skip the native delete, so the native object survives for whoever
      // takes the returned handle.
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
          fastddsPINVOKE.delete_DestinationOrderQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DestinationOrderQosPolicy() : this(fastddsPINVOKE.new_DestinationOrderQosPolicy(), true) {
  }

  public virtual void clear() {
    fastddsPINVOKE.DestinationOrderQosPolicy_clear(swigCPtr);
  }

  public DestinationOrderQosPolicyKind kind {
    set {
      // The enum crosses as a byte; if its underlying type allows values over 255, the unchecked
      // cast keeps only the low 8 bits, so 257 becomes 1.
      fastddsPINVOKE.DestinationOrderQosPolicy_kind_set(swigCPtr, (byte)value);
    } 
    get {
      DestinationOrderQosPolicyKind ret = (DestinationOrderQosPolicyKind)fastddsPINVOKE.DestinationOrderQosPolicy_kind_get(swigCPtr);
      return ret;
    } 
  }

}

}
