/*
 * Wraps native write parameters that carry sample identities and a source timestamp. Fluent
 * setters return a new non-owning WriteParams around the pointer the native call returns, rather
 * than this instance. Getters return non-owning wrappers, except get_source_timestamp(), which
 * returns a wrapper that owns its result. A static default instance is reached through
 * WRITE_PARAM_DEFAULT, and write_params_default returns a separately owned instance.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class WriteParams : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal WriteParams(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WriteParams obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WriteParams obj) {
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

  ~WriteParams() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_WriteParams(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The returned WriteParams does not own its pointer, so disposing it leaves the native object
  /// alone; the pending check runs before it is returned.
  /// </summary>
  public WriteParams sample_identity(SampleIdentity sample_id) {
    WriteParams ret = new WriteParams(fastddsPINVOKE.WriteParams_sample_identity__SWIG_0(swigCPtr, SampleIdentity.getCPtr(sample_id)), false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The SampleIdentity wrapper is non-owning, so disposing it never deletes the identity held by
  /// this object.
  /// </summary>
  public SampleIdentity get_sample_identity() {
    return new SampleIdentity(fastddsPINVOKE.WriteParams_get_sample_identity(swigCPtr), false);
  }

  public SampleIdentity sample_identity() {
    return new SampleIdentity(fastddsPINVOKE.WriteParams_sample_identity__SWIG_1(swigCPtr), false);
  }

  public WriteParams related_sample_identity(SampleIdentity sample_id) {
    WriteParams ret = new WriteParams(fastddsPINVOKE.WriteParams_related_sample_identity__SWIG_0(swigCPtr, SampleIdentity.getCPtr(sample_id)), false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SampleIdentity get_related_sample_identity() {
    return new SampleIdentity(fastddsPINVOKE.WriteParams_get_related_sample_identity(swigCPtr), false);
  }

  public SampleIdentity related_sample_identity() {
    return new SampleIdentity(fastddsPINVOKE.WriteParams_related_sample_identity__SWIG_1(swigCPtr), false);
  }

  /// <summary>
  /// This overload wraps its result with ownership set to true, while source_timestamp() below
  /// wraps its result as non-owning.
  /// </summary>
  public RTPSTime_t get_source_timestamp() {
    return new RTPSTime_t(fastddsPINVOKE.WriteParams_get_source_timestamp__SWIG_0(swigCPtr), true);
  }

  public RTPSTime_t source_timestamp() {
    return new RTPSTime_t(fastddsPINVOKE.WriteParams_source_timestamp__SWIG_0(swigCPtr), false);
  }

  public WriteParams get_source_timestamp(RTPSTime_t timestamp) {
    WriteParams ret = new WriteParams(fastddsPINVOKE.WriteParams_get_source_timestamp__SWIG_1(swigCPtr, RTPSTime_t.getCPtr(timestamp)), false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Uses swigRelease rather than getCPtr, so timestamp must own its native memory or an
  /// ApplicationException is thrown. After the call, the caller's RTPSTime_t has a zero handle and
  /// must not be used.
  /// </summary>
  public WriteParams source_timestamp(RTPSTime_t timestamp) {
    WriteParams ret = new WriteParams(fastddsPINVOKE.WriteParams_source_timestamp__SWIG_1(swigCPtr, RTPSTime_t.swigRelease(timestamp)), false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The getter returns a non-owning wrapper, or null for a zero pointer. The setter passes the
  /// handle of value, and a null value becomes a zero handle.
  /// </summary>
  public static WriteParams WRITE_PARAM_DEFAULT {
    set {
      fastddsPINVOKE.WriteParams_WRITE_PARAM_DEFAULT_set(getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.WriteParams_WRITE_PARAM_DEFAULT_get();
      WriteParams ret = (cPtr == IntPtr.Zero) ? null : new WriteParams(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// The result owns its native memory, so disposing it deletes that instance.
  /// </summary>
  public static WriteParams write_params_default() {
    return new WriteParams(fastddsPINVOKE.WriteParams_write_params_default(), true);
  }

  public WriteParams() : this(fastddsPINVOKE.new_WriteParams(), true) {
  }

}

}
