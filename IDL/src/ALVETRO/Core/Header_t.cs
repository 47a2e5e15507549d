/*
 * Wraps a native Header_t object behind a HandleRef and exposes its serial_id and timestamp fields
 * through csharp_fastdds_idlPINVOKE calls. swigCMemOwn records whether this wrapper must delete
 * the native object. Both public constructors allocate natively and own the result, while the
 * getters wrap returned pointers without ownership. Dispose, the finalizer and swigRelease all end
 * in Dispose(bool), which zeroes the handle after the first call. Calls that may fail natively
 * check SWIGPendingException afterwards and rethrow what was raised.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.Core {

public class Header_t : IDisposable, FastDDS.IRTPSData {
  protected bool swigCMemOwn;
  private HandleRef swigCPtr;

  internal Header_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Header_t obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of
    // failing here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Header_t obj) {
    if (obj != null) {
      // Ownership is cleared before Dispose so the native object survives, and the returned
      // pointer passes to the caller.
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

  ~Header_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Clearing the flag before deleting means a repeated Dispose only resets the handle and
        // never deletes twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_Header_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
      return swigCPtr.Handle;
  }

  public Header_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_t__SWIG_0(), true) {
  }

  public Header_t(Header_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_t__SWIG_1(Header_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void serial_id(fixed_string_40 _serial_id) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_t_serial_id__SWIG_0(swigCPtr, fixed_string_40.getCPtr(_serial_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_40 serial_id() {
    // The wrapper is created without ownership, so disposing it does not delete the header's
    // field.
    return new fixed_string_40(csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_t_serial_id__SWIG_1(swigCPtr), false);
  }

  public void timestamp(TimeStamp_t _timestamp) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_t_timestamp__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_timestamp));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeStamp_t timestamp() {
    return new TimeStamp_t(csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_t_timestamp__SWIG_2(swigCPtr), false);
  }

  public void serial_id(string value) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_t_serial_id__SWIG_2(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
