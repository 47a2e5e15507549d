/*
 * Wraps a native sequence of Transform_t elements and exposes its count and indexed access. The
 * public constructors create and own the native sequence, and Dispose frees it only when it is
 * owned. Elements are returned as wrappers that do not own their memory.
 */
namespace IDL.bradanex.api {

#pragma warning disable CS1591

  public class Transform_tSeq : _Transform_tSeq {
    private System.Runtime.InteropServices.HandleRef swigCPtr;
    /// <summary>
    /// The base gets the upcast pointer and this class keeps the raw one; the ownership flag comes
    /// from cMemoryOwn.
    /// </summary>
    internal Transform_tSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static System.Runtime.InteropServices.HandleRef getCPtr(Transform_tSeq obj) {
      return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Releases the native sequence to the caller with the flag cleared, so it is not deleted;
    /// throws if it is not owned.
    /// </summary>
    internal static System.Runtime.InteropServices.HandleRef swigRelease(Transform_tSeq obj) {
      if (obj != null) {
        if (!obj.swigCMemOwn)
          throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
        System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
        obj.swigCMemOwn = false;
        obj.Dispose();
        return ptr;
      } else {
        return new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }

    protected override void Dispose(bool disposing) {
      // Locked, with the flag cleared before the delete, so the native sequence is freed once.
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_bradanex_api_Transform_tSeq(swigCPtr);
          }
          swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public Transform_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_tSeq__SWIG_0(), true) {
    }

    /// <summary>
    /// max is forwarded to the native constructor as is.
    /// </summary>
    public Transform_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_tSeq__SWIG_1(max), true) {
    }

    /// <summary>
    /// Makes a native copy of other; null becomes a zero handle, and any native error is rethrown
    /// here.
    /// </summary>
    public Transform_tSeq(Transform_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_tSeq__SWIG_2(Transform_tSeq.getCPtr(other)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public uint Count() {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tSeq_Count(swigCPtr);
    }

    /// <summary>
    /// The returned wrapper does not own the element, so disposing it frees nothing; the index is
    /// not range-checked on the managed side.
    /// </summary>
    public Transform_t At(uint i) {
      return new Transform_t(csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tSeq_At(swigCPtr, i), false);
    }

}

#pragma warning restore CS1591
}
