/*
 * Wraps a native sequence of Header_t elements. The constructors create an owned native sequence
 * that is empty, built from a max value, or copied from another sequence. Count and At read it
 * through the stored handle, and Dispose or swigRelease end or hand off ownership as the type
 * wrappers do.
 */
namespace IDL.ALVETRO.Core {

using System;
using System.Runtime.InteropServices;

public class Header_tSeq : _Header_tSeq {
  private HandleRef swigCPtr;

  internal Header_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Header_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Header_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_Header_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Header_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_tSeq__SWIG_0(), true) {
  }

  public Header_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. Any exception the native copy left pending is rethrown
  /// before the new wrapper can be used.
  /// </summary>
  public Header_tSeq(Header_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_tSeq__SWIG_2(Header_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tSeq_Count(swigCPtr);
    return ret;
  }

  public Header_t At(uint i) {
      // The element wrapper is created non-owning, so disposing it never frees the element. The
      // index goes to the native call without a range check here.
      return new Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tSeq_At(swigCPtr, i), false);
  }
}

}
