/*
 * Managed sequence of ESixDPose elements backed by a native collection. The constructors create an
 * owned native sequence, either empty, from a max argument, or copied from another sequence. Count
 * and At read that sequence through native calls, and Dispose deletes it once.
 */
namespace IDL.NorviNex.EPose {
using System;
using System.Runtime.InteropServices;

public class ESixDPoseSeq : _ESixDPoseSeq {
  private HandleRef swigCPtr;

  internal ESixDPoseSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPoseSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ESixDPoseSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ESixDPoseSeq obj) {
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
          // swigCMemOwn is shared with _ESixDPoseSeq and is cleared just above, so the base
          // Dispose that follows only zeroes its own handle and the native sequence is deleted
          // once.
          csharp_fastdds_idlPINVOKE.delete_NorviNex_EPose_ESixDPoseSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ESixDPoseSeq() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPoseSeq__SWIG_0(), true) {
  }

  public ESixDPoseSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPoseSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other reaches native code as a zero handle; any exception the native copy raised is
  /// thrown here, after construction.
  /// </summary>
  public ESixDPoseSeq(ESixDPoseSeq other) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPoseSeq__SWIG_2(ESixDPoseSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPoseSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The returned element wrapper does not own its memory, so disposing it frees nothing; no
  /// managed range check runs, so keep i below Count().
  /// </summary>
  public ESixDPose At(uint i) {
    return new ESixDPose(csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPoseSeq_At(swigCPtr, i), false);
  }

}

}
