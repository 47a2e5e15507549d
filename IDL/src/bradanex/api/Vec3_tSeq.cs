/*
 * Wraps a native sequence of Vec3_t elements on top of _Vec3_tSeq, offering construction, copying,
 * an element count and indexed access through csharp_fastdds_idlPINVOKE calls on the stored
 * handle. Ownership and disposal follow the same flag-and-lock pattern as the type-support
 * wrapper, with base.Dispose run last.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class Vec3_tSeq : _Vec3_tSeq {
  private HandleRef swigCPtr;

  internal Vec3_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_Vec3_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Vec3_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Vec3_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_Vec3_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Vec3_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Vec3_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max reaches the native constructor unchanged, and no range check happens on the managed side.
  /// </summary>
  public Vec3_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Vec3_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other is passed as a zero handle. Any native error is then rethrown by the
  /// pending-exception check.
  /// </summary>
  public Vec3_tSeq(Vec3_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Vec3_tSeq__SWIG_2(Vec3_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_Vec3_tSeq_Count(swigCPtr);
    return ret;
  }

  public Vec3_t At(uint i) {
    // The element wrapper is created without ownership, so disposing it never frees the element. i
    // is not bounds-checked before the native call.
    Vec3_t ret = new Vec3_t(csharp_fastdds_idlPINVOKE.bradanex_api_Vec3_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
