/*
 * Wraps a native sequence of PoseRPY values so that managed code can build a sequence, copy one,
 * read its length and reach each element by index. Sequences built through the public constructors
 * own their native object and delete it on Dispose. Elements returned by At never own theirs.
 */
namespace IDL.ALVETRO.Geometry {
using System;
using System.Runtime.InteropServices;

public class PoseRPYSeq : _PoseRPYSeq {
  private HandleRef swigCPtr;

  internal PoseRPYSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PoseRPYSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PoseRPYSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_PoseRPYSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PoseRPYSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PoseRPYSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed to the native constructor unchanged. Nothing here checks its range, so a
  /// negative value reaches native code as it is.
  /// </summary>
  public PoseRPYSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PoseRPYSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. An exception recorded during the native construction is
  /// thrown here, after the chained constructors have already run.
  /// </summary>
  public PoseRPYSeq(PoseRPYSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PoseRPYSeq__SWIG_2(PoseRPYSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYSeq_Count(swigCPtr);
  }

  public PoseRPY At(uint i) {
    // Each call builds a new non-owning wrapper (false), so disposing it never deletes the
    // element. i is not checked against Count on the managed side.
    return new PoseRPY(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYSeq_At(swigCPtr, i), false);
  }

}

}
