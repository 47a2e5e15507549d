/*
 * Managed view of a native sequence of LiveData samples. The constructors create a native sequence
 * that this wrapper owns. Dispose deletes it once under a lock, and swigRelease hands it to other
 * code. Elements are read by index, and each element comes back as a non-owning wrapper.
 */
namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

public class LiveDataSeq : _LiveDataSeq {
  private HandleRef swigCPtr;

  internal LiveDataSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LiveDataSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives up ownership without deleting, and throws if this wrapper never owned the sequence.
  /// </summary>
  internal static HandleRef swigRelease(LiveDataSeq obj) {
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
  /// Zeroing the handle means a second call skips the native delete.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveDataSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public  LiveDataSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveDataSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max goes to the native constructor as given.
  /// </summary>
  public  LiveDataSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveDataSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is sent as a zero handle. Any native error raised while copying is rethrown once
  /// construction returns.
  /// </summary>
  public  LiveDataSeq(LiveDataSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveDataSeq__SWIG_2(LiveDataSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataSeq_Count(swigCPtr);
  }

  public LiveData At(uint i) {
    // The wrapper is built with ownership false, so disposing it never frees the element. Indexes
    // run from 0 to Count() - 1, for example 0, 1 and 2 when Count() is 3.
    return new LiveData(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataSeq_At(swigCPtr, i), false);
  }

}

}
