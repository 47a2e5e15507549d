/*
 * Wraps a native sequence of StreamingSettings_t. The constructors build an owned native sequence
 * that is empty, given a max, or copied from another. Count reads its length and At exposes one
 * element. The other wrappers' ownership-flag pattern governs Dispose and swigRelease, so the
 * native sequence is freed only while this wrapper owns it.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class StreamingSettings_tSeq : _StreamingSettings_tSeq {
  private HandleRef swigCPtr;

  internal StreamingSettings_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_StreamingSettings_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StreamingSettings_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(StreamingSettings_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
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
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_StreamingSettings_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public StreamingSettings_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_StreamingSettings_tSeq__SWIG_0(), true) {
  }

  public StreamingSettings_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_StreamingSettings_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is passed as a zero handle. A native error during the copy is rethrown once the
  /// wrapper exists.
  /// </summary>
  public StreamingSettings_tSeq(StreamingSettings_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_StreamingSettings_tSeq__SWIG_2(StreamingSettings_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_StreamingSettings_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper does not own its pointer, so disposing it leaves the element to the native
  /// sequence.
  /// </summary>
  public StreamingSettings_t At(uint i) {
    return new StreamingSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_StreamingSettings_tSeq_At(swigCPtr, i), false);
  }

}

}
