/*
 * Wraps a native sequence of Orientation32f_t elements, built on the _Orientation32f_tSeq base,
 * which receives an upcast pointer. The wrapper owns what its public constructors create, frees it
 * once in Dispose, and can give it up through swigRelease. Count and At read the native sequence,
 * and At returns element views that do not own memory.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class Orientation32f_tSeq : global::IDL.ALVETRO.Geometry._Orientation32f_tSeq {
  private HandleRef swigCPtr;

  internal Orientation32f_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Orientation32f_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Orientation32f_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      // Kept because Dispose replaces swigCPtr with a zero handle.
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
        // Only an owning wrapper deletes; a borrowed sequence just has its handle cleared.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Orientation32f_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Orientation32f_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_0(), true) {
  }

  public Orientation32f_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies another sequence natively; a null other becomes a zero handle, and any error the native
  /// copy reports is rethrown after construction.
  /// </summary>
  public Orientation32f_tSeq(Orientation32f_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_2(Orientation32f_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tSeq_Count(swigCPtr);
  }

  /// <summary>
  /// Passes the index without a managed bounds check, and wraps the element with ownership false,
  /// so the memory stays with the sequence when the element is disposed.
  /// </summary>
  public Orientation32f_t At(uint i) {
    return new Orientation32f_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tSeq_At(swigCPtr, i), false);
  }

}

}
