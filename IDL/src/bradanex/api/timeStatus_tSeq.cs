/*
 * Wraps a native sequence of TimeStatus_t elements and offers a count and indexed access. The
 * wrapper owns the native sequence when one of its public constructors creates it, and only then
 * does Dispose delete it. Elements come back as non-owning wrappers.
 */
namespace IDL.bradanex.api {

#pragma warning disable CS1591

  public class TimeStatus_tSeq : _TimeStatus_tSeq {
    private System.Runtime.InteropServices.HandleRef swigCPtr;
    /// <summary>
    /// The upcast pointer goes to the base sequence type and the raw pointer stays here; cMemoryOwn
    /// decides whether Dispose deletes it.
    /// </summary>
    internal TimeStatus_tSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static System.Runtime.InteropServices.HandleRef getCPtr(TimeStatus_tSeq obj) {
      return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Gives the native sequence to the caller without deleting it; throws when the sequence is not
    /// owned.
    /// </summary>
    internal static System.Runtime.InteropServices.HandleRef swigRelease(TimeStatus_tSeq obj) {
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
      // The lock and the flag-first order ensure the native sequence is deleted at most once.
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_bradanex_api_TimeStatus_tSeq(swigCPtr);
          }
          swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public TimeStatus_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStatus_tSeq__SWIG_0(), true) {
    }

    /// <summary>
    /// max goes to the native constructor unchanged.
    /// </summary>
    public TimeStatus_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStatus_tSeq__SWIG_1(max), true) {
    }

    /// <summary>
    /// Copies other natively; a null other arrives as a zero handle, and a native failure is thrown
    /// from this constructor.
    /// </summary>
    public TimeStatus_tSeq(TimeStatus_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_TimeStatus_tSeq__SWIG_2(TimeStatus_tSeq.getCPtr(other)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public uint Count() {
      return csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_tSeq_Count(swigCPtr);
    }

    /// <summary>
    /// The element wrapper is built with ownership false, so disposing it leaves the native element
    /// in place; i is passed through with no managed bounds check.
    /// </summary>
    public TimeStatus_t At(uint i) {
      return new TimeStatus_t(csharp_fastdds_idlPINVOKE.bradanex_api_TimeStatus_tSeq_At(swigCPtr, i), false);
    }

}

#pragma warning restore CS1591
}
