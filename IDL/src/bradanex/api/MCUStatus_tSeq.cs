/*
 * Wraps a native sequence of MCUStatus_t elements, exposing its size and indexed access. The
 * constructors create an owned native sequence that is empty, built from a max value, or copied
 * from another wrapper; Dispose deletes it only while this wrapper owns it, and swigRelease passes
 * that ownership out.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class MCUStatus_tSeq : _MCUStatus_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base type gets the upcast pointer while this class keeps the derived one; the two can
  /// differ in native code.
  /// </summary>
  internal MCUStatus_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MCUStatus_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(MCUStatus_tSeq obj) {
    if (obj != null) {
      // Releasing is refused unless this wrapper owns the sequence; otherwise the flag is cleared
      // so Dispose leaves the native sequence in place for the caller.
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_MCUStatus_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public MCUStatus_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_MCUStatus_tSeq__SWIG_0(), true) {
  }

  public MCUStatus_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_MCUStatus_tSeq__SWIG_1(max), true) {
  }

  public MCUStatus_tSeq(MCUStatus_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_MCUStatus_tSeq__SWIG_2(MCUStatus_tSeq.getCPtr(other)), true) {
    // A null other reaches native code as a zero handle; any exception native code records during
    // the copy is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tSeq_Count(swigCPtr);
  }

  public MCUStatus_t At(uint i) {
    // The element wrapper is built with ownership set to false, so disposing it does not delete
    // the element inside the sequence.
    MCUStatus_t ret = new MCUStatus_t(csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
