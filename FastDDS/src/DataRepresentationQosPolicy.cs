/*
 * Wraps a native QoS policy derived from Parameter_t and exposes its m_value vector as a
 * DataRepresentationIdVector. Construction splits the pointer between this class and the base.
 * Disposal deletes through this class before letting the base zero its own handle.
 */
namespace FastDDS {

public class DataRepresentationQosPolicy : Parameter_t {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal DataRepresentationQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DataRepresentationQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(DataRepresentationQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(DataRepresentationQosPolicy obj) {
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
  /// Clearing swigCMemOwn here, before base.Dispose runs, means the base sees an unowned object and
  /// only resets its handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataRepresentationQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The getter builds a fresh wrapper on every read, or returns null for a zero pointer. That
  /// wrapper is created with ownership false, so disposing it deletes nothing. The setter passes
  /// the given vector's pointer, and a null value becomes a zero handle.
  /// </summary>
  public DataRepresentationIdVector m_value {
    set {
      fastddsPINVOKE.DataRepresentationQosPolicy_m_value_set(swigCPtr, DataRepresentationIdVector.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.DataRepresentationQosPolicy_m_value_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new DataRepresentationIdVector(cPtr, false);
    }
  }

}

}
