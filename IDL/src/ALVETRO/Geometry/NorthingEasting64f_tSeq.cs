/*
 * Wraps a native sequence of NorthingEasting64f_t elements, on top of the _NorthingEasting64f_tSeq
 * base, using the same ownership scheme as the type wrappers: an owned native object is deleted
 * once on Dispose, and swigRelease passes it on. Constructors create an empty sequence, one sized
 * by max, or a copy of another sequence. Count and At read through the native pointer.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class NorthingEasting64f_tSeq : _NorthingEasting64f_tSeq {
  private HandleRef swigCPtr;

  internal NorthingEasting64f_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NorthingEasting64f_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(NorthingEasting64f_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      // Read before Dispose, which zeroes swigCPtr.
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_NorthingEasting64f_tSeq(swigCPtr);
        }
        // Zeroing the handle turns later Dispose calls into no-ops apart from the base call.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public NorthingEasting64f_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_0(), true) {
  }

  public NorthingEasting64f_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is passed as a zero handle; any error the native copy reports is rethrown only
  /// after the new wrapper has taken ownership.
  /// </summary>
  public NorthingEasting64f_tSeq(NorthingEasting64f_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_2(NorthingEasting64f_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is created with ownership false, so disposing it never frees memory that
  /// the sequence holds. The index is passed on without a managed bounds check.
  /// </summary>
  public NorthingEasting64f_t At(uint i) {
    return new NorthingEasting64f_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tSeq_At(swigCPtr, i), false);
  }

}

}
