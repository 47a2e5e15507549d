/*
 * Gives managed code a sequence of Position32f_t values held natively: it can be created empty,
 * with max, or from another sequence, and read through Count and At. Each constructor here owns
 * its native sequence and deletes it on Dispose. Each element from At is a non-owning view whose
 * lifetime depends on the native element it points to.
 */
namespace IDL.ALVETRO.Geometry {
using System;
using System.Runtime.InteropServices;

public class Position32f_tSeq : _Position32f_tSeq {
  private HandleRef swigCPtr;

  internal Position32f_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Position32f_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Position32f_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Position32f_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Position32f_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is forwarded to the native constructor with no managed-side check, including zero or
  /// negative values.
  /// </summary>
  public Position32f_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// other is unwrapped with getCPtr, so null passes a null pointer. Any exception recorded by the
  /// native construction is rethrown once the chained constructors finish.
  /// </summary>
  public Position32f_tSeq(Position32f_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_tSeq__SWIG_2(Position32f_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    // Reads the length from the native sequence on every call, and nothing is cached on the
    // managed side.
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tSeq_Count(swigCPtr);
  }

  public Position32f_t At(uint i) {
    // A fresh wrapper is made on every call with ownership set to false, so its Dispose leaves the
    // element alone. Checking i against Count is left to the caller or to native code.
    return new Position32f_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tSeq_At(swigCPtr, i), false);
  }

}

}
