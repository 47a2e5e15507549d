/*
 * Wraps two native message types, each holding a header and a description, behind a pointer held
 * in a HandleRef. A flag records whether the wrapper owns that pointer, and Dispose deletes the
 * native object only when it does. Getters hand back member wrappers built with the ownership flag
 * set to false. Setters call into native code and then rethrow any exception the native side
 * queued.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.Status {

/// <summary>
/// Holds a native pointer in swigCPtr and, while swigCMemOwn is true, is responsible for deleting
/// it.
/// </summary>
public class VehicleProgression : IDisposable, FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must free the native object. Dispose and swigRelease both clear
  /// it.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Passing cMemoryOwn as false wraps a pointer that someone else frees, so disposing this wrapper
  /// never deletes it.
  /// </summary>
  internal VehicleProgression(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleProgression obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of
    // throwing here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(VehicleProgression obj) {
    if (obj != null) {
      // Throws on a non-owning wrapper. Otherwise it clears the flag before Dispose, so Dispose
      // only zeroes the handle, and the returned pointer becomes the caller's to free.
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
  /// Dispose(false) follows the same path as an explicit Dispose, so an owned native object is
  /// still deleted if the wrapper is never disposed.
  /// </summary>
  ~VehicleProgression() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock and the zero-handle check make a second Dispose a no-op. The flag is cleared before
    // the delete, so the object is never freed twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleProgression(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
      return swigCPtr.Handle;
  }

  /// <summary>
  /// The wrapper owns the new native object it creates.
  /// </summary>
  public VehicleProgression() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgression__SWIG_0(), true) {
  }

  /// <summary>
  /// A null x sends a zero handle to the native copy. If the native side reported an error, it is
  /// thrown here after construction.
  /// </summary>
  public VehicleProgression(VehicleProgression x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgression__SWIG_1(VehicleProgression.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void header(IDL.ALVETRO.Core.Header_t _header) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgression_header__SWIG_0(swigCPtr, IDL.ALVETRO.Core.Header_t.getCPtr(_header));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Passes false as the ownership flag, the flag that in this class stops Dispose from deleting
  /// the object.
  /// </summary>
  public IDL.ALVETRO.Core.Header_t header() {
    return new IDL.ALVETRO.Core.Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgression_header__SWIG_1(swigCPtr), false);
  }

  public void description(fixed_string_255 _description) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgression_description__SWIG_0(swigCPtr, fixed_string_255.getCPtr(_description));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_255 description() {
    return new fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgression_description__SWIG_1(swigCPtr), false);
  }

  /// <summary>
  /// Hands the managed string straight to the native setter, and no fixed_string_255 wrapper is
  /// created.
  /// </summary>
  public void description(string value) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgression_description__SWIG_2(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

/// <summary>
/// Has the same ownership and dispose rules as VehicleProgression, but calls its own native create,
/// delete and accessor functions.
/// </summary>
public class VehicleStatus : IDisposable, FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VehicleStatus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VehicleStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(VehicleStatus obj) {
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

  ~VehicleStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Runs only for an owning wrapper with a nonzero handle. Non-owning wrappers just drop
          // the pointer.
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
      return swigCPtr.Handle;
  }

  public VehicleStatus() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatus__SWIG_0(), true) {
  }

  public VehicleStatus(VehicleStatus x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatus__SWIG_1(VehicleStatus.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void header(IDL.ALVETRO.Core.Header_t _header) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatus_header__SWIG_0(swigCPtr, IDL.ALVETRO.Core.Header_t.getCPtr(_header));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned Header_t is built with ownership false, the same as VehicleProgression.header().
  /// </summary>
  public IDL.ALVETRO.Core.Header_t header() {
    return new IDL.ALVETRO.Core.Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatus_header__SWIG_1(swigCPtr), false);
  }

  public void description(fixed_string_255 _description) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatus_description__SWIG_0(swigCPtr, fixed_string_255.getCPtr(_description));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_255 description() {
    return new fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatus_description__SWIG_1(swigCPtr), false);
  }

  /// <summary>
  /// Any error the native side raises while it copies the string surfaces on the next line.
  /// </summary>
  public void description(string value) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatus_description__SWIG_2(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
