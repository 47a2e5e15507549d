/*
 * Wraps a native sequence of PinholeCameraParams_t elements and exposes its element count and
 * access by index. Each constructor allocates an owned native sequence, empty, from a max value,
 * or as a copy of another wrapper, which Dispose deletes while ownership is held. swigRelease
 * clears ownership and returns the pointer, after which this wrapper no longer refers to the
 * sequence.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class PinholeCameraParams_tSeq : _PinholeCameraParams_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base is built from the upcast pointer because base and derived native addresses can
  /// differ; this class keeps the derived pointer for its own calls.
  /// </summary>
  internal PinholeCameraParams_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PinholeCameraParams_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PinholeCameraParams_tSeq obj) {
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
      // A zero handle means the sequence was already disposed or released, so nothing is deleted
      // again.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_PinholeCameraParams_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PinholeCameraParams_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_PinholeCameraParams_tSeq__SWIG_0(), true) {
  }

  public PinholeCameraParams_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_PinholeCameraParams_tSeq__SWIG_1(max), true) {
  }

  public PinholeCameraParams_tSeq(PinholeCameraParams_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_PinholeCameraParams_tSeq__SWIG_2(PinholeCameraParams_tSeq.getCPtr(other)), true) {
    // getCPtr turns a null other into a zero handle; an exception recorded by native code during
    // the copy is rethrown here.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tSeq_Count(swigCPtr);
  }

  public PinholeCameraParams_t At(uint i) {
    // Passing false marks the element wrapper as non-owning, so disposing it leaves the element in
    // the sequence intact.
    PinholeCameraParams_t ret = new PinholeCameraParams_t(csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
