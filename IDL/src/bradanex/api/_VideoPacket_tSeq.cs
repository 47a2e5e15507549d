/*
 * Holds a native loanable collection for VideoPacket_t and exposes only lifetime handling over
 * LoanableCollection. The wrapper deletes native memory on Dispose only while it owns it.
 * swigRelease clears that ownership before disposing and returns the still-valid handle, and it
 * throws if ownership was never held.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class _VideoPacket_tSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _VideoPacket_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api__VideoPacket_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_VideoPacket_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(_VideoPacket_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api__VideoPacket_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }
}
}
