/*
 * Managed view of a native sequence of LiveMap samples. Construction creates a native sequence
 * that this wrapper owns, either empty, from max or as a copy. Dispose deletes it once under a
 * lock, and swigRelease passes it on undeleted. At returns elements as wrappers that own nothing.
 */
namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

public class LiveMapSeq : _LiveMapSeq {
  private HandleRef swigCPtr;

  internal LiveMapSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LiveMapSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out. Throws when this wrapper does not own the sequence.
  /// </summary>
  internal static HandleRef swigRelease(LiveMapSeq obj) {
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

  /// <summary>
  /// After the first call the handle is zero, so repeated calls do not delete again.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveMapSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public  LiveMapSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveMapSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is handed to the native constructor unchanged.
  /// </summary>
  public  LiveMapSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveMapSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. Native copy errors are rethrown after construction.
  /// </summary>
  public  LiveMapSeq(LiveMapSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveMapSeq__SWIG_2(LiveMapSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapSeq_Count(swigCPtr);
  }

  public LiveMap At(uint i) {
    // Ownership stays with the sequence, so disposing the returned LiveMap frees nothing. Valid
    // indexes run from 0 to Count() - 1.
    return new LiveMap(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapSeq_At(swigCPtr, i), false);
  }

}

}
