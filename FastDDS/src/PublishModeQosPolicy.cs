/*
 * Wraps a native publish-mode QoS policy so managed code can read and write its kind and flow
 * controller name, and reset it, through P/Invoke calls. This wrapper keeps its own handle to the
 * native object, while the QosPolicy base holds the upcast handle. Both share the base's ownership
 * flag, so disposal has to run through this class before the base.
 */
namespace FastDDS {
public class PublishModeQosPolicy : QosPolicy {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  /// <summary>
  /// The pointer is upcast before it reaches the base constructor, so the base stores a
  /// QosPolicy-typed handle while swigCPtr keeps the original one for this class's native calls.
  /// </summary>
  internal PublishModeQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.PublishModeQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(PublishModeQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. The flag is cleared before Dispose, so Dispose only
  /// zeroes the handles and deletes nothing. A null object yields a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(PublishModeQosPolicy obj) {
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
  /// Deletes through the derived native destructor and clears the shared flag first. The following
  /// base.Dispose therefore sees it false, skips its own delete and only zeroes its handle. A
  /// second call finds a zero handle and does nothing here.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PublishModeQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PublishModeQosPolicyKind_t kind { 
    // The enum value is narrowed to a byte for the native setter.
    set { fastddsPINVOKE.PublishModeQosPolicy_kind_set(swigCPtr, (byte)value); } 
    get { return (PublishModeQosPolicyKind_t)fastddsPINVOKE.PublishModeQosPolicy_kind_get(swigCPtr); } 
  } 
  
  public string flow_controller_name { 
    // Both accessors marshal a managed string and rethrow any error the native side left pending.
    set { fastddsPINVOKE.PublishModeQosPolicy_flow_controller_name_set(swigCPtr, value); if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
 } 
    get { string ret = fastddsPINVOKE.PublishModeQosPolicy_flow_controller_name_get(swigCPtr); if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve(); return ret; } 
  } 
  
  /// <summary>
  /// Overrides the base so the native publish-mode clear runs instead of the generic one.
  /// </summary>
  public override void clear() {
    fastddsPINVOKE.PublishModeQosPolicy_clear(swigCPtr);
  }

  public PublishModeQosPolicy() : this(fastddsPINVOKE.new_PublishModeQosPolicy(), true) {
  }

}
}
