/*
 * Holds the native handle for the FastDDS.LoanableCollection layer that ESixDPoseSeq extends, with
 * the same ownership rules: getCPtr maps null to a zero handle, swigRelease hands ownership out,
 * and Dispose deletes the native object only while it is still owned.
 */
namespace IDL.NorviNex.EPose {
using System;
using System.Runtime.InteropServices;

public class _ESixDPoseSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _ESixDPoseSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_EPose__ESixDPoseSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_ESixDPoseSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_ESixDPoseSeq obj) {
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
      // When ESixDPoseSeq has already cleared the shared ownership flag, this pass only zeroes the
      // handle and moves on to the base class.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_EPose__ESixDPoseSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}

}
