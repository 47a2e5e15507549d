/*
 * Wraps a native sequence of Point3D_t samples, offering the same construction, count and indexed
 * access as the other sequence wrappers. Sequences made by the public constructors own their
 * native storage and delete it on Dispose. Elements handed out by At are non-owning views.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class Point3D_tSeq : _Point3D_tSeq {
  private HandleRef swigCPtr;

  internal static new HandleRef getCPtr(Point3D_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Fails if memory is not owned; otherwise it clears ownership, disposes without deleting and
  /// returns the previous handle.
  /// </summary>
  internal static new HandleRef swigRelease(Point3D_tSeq obj) {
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
  /// Only an owning wrapper deletes the native sequence. Every path zeroes the handle before base
  /// disposal.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Point3D_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  internal Point3D_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public Point3D_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Point3D_tSeq__SWIG_0(), true) {
  }

  public Point3D_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Point3D_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Native copy of other, where null becomes a zero handle. A pending native exception is rethrown
  /// after construction.
  /// </summary>
  public Point3D_tSeq(Point3D_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Point3D_tSeq__SWIG_2(Point3D_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element wrapper does not own its native element, so disposing it frees nothing.
  /// </summary>
  public new Point3D_t At(uint i) {
    Point3D_t ret = new Point3D_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
