/*
 * Manages a native sequence of ColoredPoints_t samples. Its constructors build an empty sequence,
 * one sized by max, or a copy of another sequence, and each wrapper owns the result. Count and At
 * read through swigCPtr, while disposal and ownership transfer follow the same owned-flag pattern
 * as the other wrappers.
 */
namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

public class ColoredPoints_tSeq : _ColoredPoints_tSeq {
  private HandleRef swigCPtr;

  internal ColoredPoints_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ColoredPoints_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ColoredPoints_tSeq obj) {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_ColoredPoints_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ColoredPoints_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_0(), true) {
  }

  public ColoredPoints_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. Only this constructor checks for a pending native
  /// exception, which covers a rejected copy.
  /// </summary>
  public ColoredPoints_tSeq(ColoredPoints_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_2(ColoredPoints_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element wrapper is created with ownership false, so disposing it never frees memory inside
  /// the sequence. The index is not range-checked on the managed side.
  /// </summary>
  public ColoredPoints_t At(uint i) {
    ColoredPoints_t ret = new ColoredPoints_t(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}
}
