/*
 * Wraps a native sequence of PointENZ_t and exposes its length and indexed element access to C#.
 * It uses the same ownership rules as the type-support wrappers: the inherited swigCMemOwn flag
 * decides whether Dispose deletes the native sequence, and swigRelease transfers the pointer.
 * Elements come back as non-owning PointENZ_t wrappers.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;
using global::FastDDS;

public class PointENZ_tSeq : _PointENZ_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast address while this class keeps the derived one, and cMemoryOwn
  /// sets whether Dispose frees the native sequence.
  /// </summary>
  internal PointENZ_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointENZ_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws unless the memory is owned. It clears ownership, zeroes the handle through Dispose, and
  /// returns the old pointer.
  /// </summary>
  internal static HandleRef swigRelease(PointENZ_tSeq obj) {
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
  /// Under the lock, the native delete runs only while the handle is nonzero and owned, so repeated
  /// calls cannot free the sequence twice.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_PointENZ_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PointENZ_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max goes straight to the native constructor, with no range check on the managed side.
  /// </summary>
  public PointENZ_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies another sequence. A null argument becomes a zero pointer, and any native error it
  /// causes is rethrown here.
  /// </summary>
  public PointENZ_tSeq(PointENZ_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_2(PointENZ_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// i is not range-checked here. The element wrapper is created with ownership false, so disposing
  /// it never deletes the native element.
  /// </summary>
  public PointENZ_t At(uint i) {
    return new PointENZ_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tSeq_At(swigCPtr, i), false);
  }
}

}
