/*
 * Wraps a native sequence of ImuData_t so C# can create one, read its length and reach its
 * elements by index. A sequence can start empty, take a max argument, or copy another sequence.
 * Dispose deletes the native sequence only when this wrapper owns it.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class ImuData_tSeq : _ImuData_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base wrapper gets the upcast pointer, while swigCPtr keeps the original pointer for the
  /// sequence calls.
  /// </summary>
  internal ImuData_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImuData_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal new static HandleRef swigRelease(ImuData_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImuData_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ImuData_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuData_tSeq__SWIG_0(), true) {
  }

  public ImuData_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuData_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// getCPtr turns a null other into a zero handle. Any error the native copy records is rethrown
  /// once the object is constructed.
  /// </summary>
  public ImuData_tSeq(ImuData_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuData_tSeq__SWIG_2(ImuData_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_tSeq_Count(swigCPtr);
    return ret;
  }

  public ImuData_t At(uint i) {
    // The element wrapper is created with cMemoryOwn false, so disposing it never deletes the
    // element; the sequence keeps the native element.
    ImuData_t ret = new ImuData_t(csharp_fastdds_idlPINVOKE.bradanex_api_ImuData_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}
}
