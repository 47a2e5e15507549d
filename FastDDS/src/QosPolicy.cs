/*
 * Base wrapper for native QoS policies. It owns its native object only when told so, and then
 * deletes it through delete_QosPolicy on Dispose or finalization. Derived policies pass an upcast
 * pointer to its constructor and share its ownership flag. The hasChanged flag, send_always and
 * clear are forwarded to native code.
 */
namespace FastDDS {
public class QosPolicy : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal QosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(QosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws when not owned. Otherwise it clears the flag so Dispose zeroes the handle without
  /// deleting, then returns the old handle. A null object yields a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(QosPolicy obj) {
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

  ~QosPolicy() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// A zero handle makes repeated calls no-ops. Clearing ownership before the delete keeps it to at
  /// most one.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_QosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public bool hasChanged { 
    set { fastddsPINVOKE.QosPolicy_hasChanged_set(swigCPtr, value); } 
    get { return fastddsPINVOKE.QosPolicy_hasChanged_get(swigCPtr); } 
  } 
  
  public virtual bool send_always() {
    return fastddsPINVOKE.QosPolicy_send_always(swigCPtr);
  }

  /// <summary>
  /// Virtual so derived wrappers can route to their own native clear, as PublishModeQosPolicy does.
  /// </summary>
  public virtual void clear() {
    fastddsPINVOKE.QosPolicy_clear(swigCPtr);
  }

}
}
