/*
 * Wraps a native durability QoS policy derived from Parameter_t and exposes its kind field. The
 * enum is converted to and from a byte at the native boundary.
 */
namespace FastDDS {

public class DurabilityQosPolicy : Parameter_t {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal DurabilityQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DurabilityQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(DurabilityQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(DurabilityQosPolicy obj) {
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

  /// <summary>
  /// Deletes through delete_DurabilityQosPolicy when owned. base.Dispose then runs with swigCMemOwn
  /// already false, so it only clears the base handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DurabilityQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

/// <summary>
/// Each access goes straight to the native field, and nothing is cached here. The enum is cast to
/// byte when written, and the returned byte is cast back to the enum when read.
/// </summary>
public DurabilityQosPolicyKind_t kind {
    set {
      fastddsPINVOKE.DurabilityQosPolicy_kind_set(swigCPtr, (byte)value);
    }
    get {
      return (DurabilityQosPolicyKind_t)fastddsPINVOKE.DurabilityQosPolicy_kind_get(swigCPtr);
    }
  }

}

}
