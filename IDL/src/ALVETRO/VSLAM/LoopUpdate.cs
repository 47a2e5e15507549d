/*
 * Wraps a native LoopUpdate record behind a HandleRef so managed code can create, read and write
 * it and pass it around as IRTPSData. Every accessor forwards swigCPtr to a
 * csharp_fastdds_idlPINVOKE entry point, and the object-typed setters then rethrow any pending
 * native exception. The swigCMemOwn flag tracks who owns the native memory: Dispose, the finalizer
 * or swigRelease end that ownership, and getters return wrappers that do not own what they point
 * to.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.VSLAM {

using FastDDS;
public class LoopUpdate : IDisposable, IRTPSData {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object on disposal; the public constructors set
  /// it, while wrappers built by the internal constructor with false only borrow the pointer.
  /// </summary>
  protected bool swigCMemOwn;

  internal LoopUpdate(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so native calls receive a null pointer instead of a
  /// NullReferenceException being raised here.
  /// </summary>
  internal static HandleRef getCPtr(LoopUpdate obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to a new owner: the flag is cleared before Dispose, so disposal
  /// zeroes the handle without deleting the object, and the old handle is returned. Throws if this
  /// wrapper never owned the memory; null yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(LoopUpdate obj) {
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

  ~LoopUpdate() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Under a lock, deletes the native object only if owned, then zeroes the handle so repeated
  /// calls do nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LoopUpdate(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns the raw pointer, which is zero once disposed or released.
  /// </summary>
  public IntPtr GetHandle()
        {
            return swigCPtr.Handle;		
  }

  public LoopUpdate() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LoopUpdate__SWIG_0(), true) {
  }

  /// <summary>
  /// Creates a new owned native object from x's handle; a null x passes a zero handle, and any
  /// native error is rethrown here.
  /// </summary>
  public LoopUpdate(LoopUpdate x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LoopUpdate__SWIG_1(LoopUpdate.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void old_landmarks(ColoredPoints_t _old_landmarks) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_0(swigCPtr, ColoredPoints_t.getCPtr(_old_landmarks));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned wrapper is created with ownership false, so disposing it never deletes the native
  /// data it points to.
  /// </summary>
  public ColoredPoints_t old_landmarks() {
    ColoredPoints_t ret = new ColoredPoints_t(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void new_landmarks(ColoredPoints_t _new_landmarks) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_0(swigCPtr, ColoredPoints_t.getCPtr(_new_landmarks));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public ColoredPoints_t new_landmarks() {
    ColoredPoints_t ret = new ColoredPoints_t(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void H_kf_0(double_16_array _H_kf_0) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_0(swigCPtr, double_16_array.getCPtr(_H_kf_0));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public double_16_array H_kf_0() {
    double_16_array ret = new double_16_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_1(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Scalar setters skip the pending-exception check that the object-typed setters make.
  /// </summary>
  public void id(ulong _id) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_id__SWIG_0(swigCPtr, _id);
  }

  public ulong id() {
    ulong ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_id__SWIG_1(swigCPtr);
    return ret;
  }

  public void timestamp_ns(long _timestamp_ns) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_0(swigCPtr, _timestamp_ns);
  }

  public long timestamp_ns() {
    long ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_1(swigCPtr);
    return ret;
  }

  public void session_status(fixed_string_255 _session_status) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_0(swigCPtr, fixed_string_255.getCPtr(_session_status));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_255 session_status() {
    fixed_string_255 ret = new fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_1(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Overload taking a managed string, passed to native code without building a fixed_string_255
  /// first.
  /// </summary>
  public void session_status(string value) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_2(swigCPtr, value);
  if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
