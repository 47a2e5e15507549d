/*
 * Wraps a native LifespanQosPolicy that derives from Parameter_t and exposes its duration field as
 * a read-write property. The base keeps the upcast pointer and the ownership flag, while this
 * class keeps the derived pointer. Its Dispose override deletes through the derived pointer and
 * then lets the base clear its own handle.
 */
namespace FastDDS {

public class LifespanQosPolicy : Parameter_t {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by LifespanQosPolicy_SWIGUpcast, while swigCPtr holds
  /// the unconverted one that every member here uses.
  /// </summary>
  internal LifespanQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.LifespanQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(LifespanQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(LifespanQosPolicy obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_LifespanQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      // swigCMemOwn is the shared base field and is already false by this point, so the base only
      // zeroes its handle and does not delete a second time.
      base.Dispose(disposing);
    }
  }

  public Duration_t duration {
    set {
      fastddsPINVOKE.LifespanQosPolicy_duration_set(swigCPtr, Duration_t.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.LifespanQosPolicy_duration_get(swigCPtr);
      // Each read builds a new Duration_t over the returned pointer with cMemoryOwn false, so two
      // reads give distinct wrapper objects. A zero pointer yields null.
      return (cPtr == global::System.IntPtr.Zero) ? null : new Duration_t(cPtr, false);
    }
  }

}

}
