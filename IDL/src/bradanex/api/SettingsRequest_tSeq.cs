/*
 * Wraps a native sequence of SettingsRequest_t. The constructors create an owned native sequence
 * that is empty, given a max, or copied from another. Count reads its length and At views one
 * element. Disposal and ownership transfer follow the flag-driven pattern of the other wrappers,
 * so the native sequence is freed only while this wrapper owns it.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class SettingsRequest_tSeq : _SettingsRequest_tSeq {
  private HandleRef swigCPtr;

  internal SettingsRequest_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SettingsRequest_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SettingsRequest_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_SettingsRequest_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SettingsRequest_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SettingsRequest_tSeq__SWIG_0(), true) {
  }

  public SettingsRequest_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SettingsRequest_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. An error raised by the native copy is rethrown here, after
  /// the wrapper has been built.
  /// </summary>
  public SettingsRequest_tSeq(SettingsRequest_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SettingsRequest_tSeq__SWIG_2(SettingsRequest_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is created without ownership, so disposing it never frees the element; the
  /// native sequence keeps that memory.
  /// </summary>
  public SettingsRequest_t At(uint i) {
    return new SettingsRequest_t(csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tSeq_At(swigCPtr, i), false);
  }

}

}
