/*
 * Wraps a native sequence of OrientationRPY_t samples and exposes construction, element count and
 * indexed access through csharp_fastdds_idlPINVOKE. Instances built by the public constructors own
 * their native sequence and delete it on Dispose. Element wrappers returned by At never own their
 * element.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class OrientationRPY_tSeq : _OrientationRPY_tSeq {
  private HandleRef swigCPtr;

  internal static new HandleRef getCPtr(OrientationRPY_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws unless this wrapper owns its memory, then disposes it without deleting and returns the
  /// prior handle to the new owner.
  /// </summary>
  internal static new HandleRef swigRelease(OrientationRPY_tSeq obj) {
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
  /// Deletes the native sequence only when owned. It always zeroes the handle under the lock before
  /// the base disposes its upcast handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_OrientationRPY_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  internal OrientationRPY_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public OrientationRPY_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_0(), true) {
  }

  public OrientationRPY_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies another sequence in native code. A null argument is passed as a zero handle, and any
  /// pending native exception is rethrown once the wrapper is built.
  /// </summary>
  public OrientationRPY_tSeq(OrientationRPY_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_2(OrientationRPY_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element wrapper is made with ownership off, so disposing it never deletes the native
  /// element.
  /// </summary>
  public new OrientationRPY_t At(uint i) {
    OrientationRPY_t ret = new OrientationRPY_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
