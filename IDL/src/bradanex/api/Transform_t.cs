/*
 * Wraps a native Transform_t that holds a Quaternion_t q and a Vec3_t translation, read and
 * written through csharp_fastdds_idlPINVOKE calls on the stored handle. Public constructors create
 * owned native objects, and Dispose or the finalizer deletes them exactly once. swigRelease lets a
 * caller take over that memory instead.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

public class Transform_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Transform_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Transform_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Transform_t obj) {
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

  ~Transform_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes only when owned, then clears the handle, so repeated calls do nothing further.
  /// Dispose() also calls SuppressFinalize, so the finalizer is skipped entirely.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_Transform_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public Transform_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_t__SWIG_0(), true) {
  }

  /// <summary>
  /// getCPtr turns a null x into a zero handle. A pending native exception is rethrown only after
  /// this wrapper has taken ownership of whatever pointer came back.
  /// </summary>
  public Transform_t(Transform_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_t__SWIG_1(Transform_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Only q's handle is passed and its ownership flag is untouched, so q stays owned by the caller.
  /// Any native-side error is rethrown.
  /// </summary>
  public void q(Quaternion_t _q) {
    csharp_fastdds_idlPINVOKE.bradanex_api_Transform_t_q__SWIG_0(swigCPtr, Quaternion_t.getCPtr(_q));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a non-owning wrapper; disposing it leaves the native Quaternion_t in place.
  /// </summary>
  public Quaternion_t q() {
    return new Quaternion_t(csharp_fastdds_idlPINVOKE.bradanex_api_Transform_t_q__SWIG_2(swigCPtr), false);
  }

  public void translation(Vec3_t _translation) {
    csharp_fastdds_idlPINVOKE.bradanex_api_Transform_t_translation__SWIG_0(swigCPtr, Vec3_t.getCPtr(_translation));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Also non-owning, like q().
  /// </summary>
  public Vec3_t translation() {
    return new Vec3_t(csharp_fastdds_idlPINVOKE.bradanex_api_Transform_t_translation__SWIG_2(swigCPtr), false);
  }
}

}
