/*
 * Managed sequence of ETestString elements over a native collection. An owned native sequence is
 * made by one of three constructors: empty, from max, or as a copy. Count and At query it through
 * native calls, and Dispose deletes it a single time.
 */
namespace IDL.NorviNex.ETest {
using System;
using System.Runtime.InteropServices;

public class ETestStringSeq : _ETestStringSeq {
  private HandleRef swigCPtr;

  internal ETestStringSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ETestStringSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ETestStringSeq obj) {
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
          // The ownership flag is shared with _ETestStringSeq and was cleared above, so the base
          // Dispose called afterwards only zeroes its own handle, leaving one native delete in
          // total.
          csharp_fastdds_idlPINVOKE.delete_NorviNex_ETest_ETestStringSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ETestStringSeq() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestStringSeq__SWIG_0(), true) {
  }

  public ETestStringSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestStringSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle for the native copy; an exception raised there is rethrown
  /// once the constructor chain finishes.
  /// </summary>
  public ETestStringSeq(ETestStringSeq other) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestStringSeq__SWIG_2(ETestStringSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringSeq_Count(swigCPtr);
  }

  /// <summary>
  /// The element wrapper is created without ownership, so its disposal frees nothing; i goes to
  /// native code unchecked, so keep it below Count().
  /// </summary>
  public ETestString At(uint i) {
    return new ETestString(csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringSeq_At(swigCPtr, i), false);
  }

}

}
