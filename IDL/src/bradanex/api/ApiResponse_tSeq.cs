/*
 * Wraps a natively allocated sequence of ApiResponse_t and tracks whether this wrapper owns it.
 * Public constructors allocate natively and take ownership. Dispose deletes the native object only
 * while it is owned. swigRelease hands ownership to the caller instead, and At returns element
 * wrappers that do not own their memory.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public  class ApiResponse_tSeq : _ApiResponse_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer, while this class keeps the original pointer for its own
  /// native calls.
  /// </summary>
  internal ApiResponse_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_ApiResponse_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ApiResponse_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ApiResponse_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership first makes the following Dispose drop the handle without deleting the
      // native object.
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
          // Cleared before the delete call so a repeated Dispose cannot delete twice.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_ApiResponse_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ApiResponse_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ApiResponse_tSeq__SWIG_0(), true) {
  }

  public ApiResponse_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ApiResponse_tSeq__SWIG_1(max), true) {
  }

  public ApiResponse_tSeq(ApiResponse_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ApiResponse_tSeq__SWIG_2(ApiResponse_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_ApiResponse_tSeq_Count(swigCPtr);
  }

  public ApiResponse_t At(uint i) {
    // Passing false means the element wrapper never deletes the element it points to.
    return new ApiResponse_t(csharp_fastdds_idlPINVOKE.bradanex_api_ApiResponse_tSeq_At(swigCPtr, i), false);
  }

}

}
