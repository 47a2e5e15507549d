/*
 * Wraps a native loanable sequence of encoded images and adds only lifetime handling. It keeps the
 * derived native pointer beside the upcast one given to FastDDS.LoanableCollection. Dispose
 * deletes the native object only when owned, then zeroes the handle so a second call does nothing
 * natively.
 */
namespace IDL.ALVETRO.Sensor.Camera {

using System;
using System.Runtime.InteropServices;

public class _EncodedImageSeq : FastDDS.LoanableCollection {
  private HandleRef swigCPtr;

  internal _EncodedImageSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera__EncodedImageSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(_EncodedImageSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws when the wrapper does not own its memory; otherwise ownership moves to the caller along
  /// with the returned handle.
  /// </summary>
  internal static HandleRef swigRelease(_EncodedImageSeq obj) {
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
    lock (this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera__EncodedImageSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}
}
