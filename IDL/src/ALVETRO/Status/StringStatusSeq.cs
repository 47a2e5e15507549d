/*
 * Wraps a native sequence of string status samples and exposes its length and indexed element
 * access. The sequence wrapper may own its native memory, while each element returned by At is a
 * view that does not own it.
 */
namespace IDL.ALVETRO.Status {

using System;
using System.Runtime.InteropServices;

public class StringStatusSeq : _StringStatusSeq {
  /// <summary>
  /// Handle to the native sequence as this type; the base class holds the upcast pointer, and
  /// Dispose zeroes this one.
  /// </summary>
  private HandleRef swigCPtr;

  internal StringStatusSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StringStatusSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(StringStatusSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_StringStatusSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public StringStatusSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_StringStatusSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed unchanged to the native constructor, and the new sequence is owned by this
  /// wrapper.
  /// </summary>
  public StringStatusSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_StringStatusSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle. Any exception recorded by the native copy is rethrown
  /// before the constructor returns.
  /// </summary>
  public StringStatusSeq(StringStatusSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_StringStatusSeq__SWIG_2(StringStatusSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusSeq_Count(swigCPtr);
    return returnValue;
  }

  /// <summary>
  /// The element wrapper is built with ownership false, so disposing it never deletes the element.
  /// Valid indices run from 0 to Count() minus 1, for example 0, 1 and 2 when Count() is 3.
  /// </summary>
  public StringStatus At(uint i) {
    StringStatus returnValue = new StringStatus(csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusSeq_At(swigCPtr, i), false);
    return returnValue;
  }

}

}
