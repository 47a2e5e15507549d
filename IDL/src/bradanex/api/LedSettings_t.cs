/*
 * Wraps a native settings record behind a handle with the same ownership and disposal scheme as
 * the wrapper above. It holds a mode stored as an enum and an intensity stored as a signed byte,
 * each with a write overload and a read overload forwarding to the interop class.
 */
#pragma warning disable 1591

namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;
using FastDDS;

public class LedSettings_t : IDisposable, IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LedSettings_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LedSettings_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native pointer to the caller and leaves this wrapper inert; it throws if ownership
  /// was never held.
  /// </summary>
  internal static HandleRef swigRelease(LedSettings_t obj) {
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

  ~LedSettings_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the object was already disposed or released, so repeat calls are
      // no-ops; a non-owning wrapper only forgets its pointer.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_LedSettings_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public LedSettings_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_LedSettings_t__SWIG_0(), true) {
  }

  public LedSettings_t(LedSettings_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_LedSettings_t__SWIG_1(LedSettings_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The enum crosses as its int value, and the read casts back unchecked, so a native number with
  /// no named member comes back as a bare numeric enum value.
  /// </summary>
  public void mode(StrobeOutput_e _mode) {
    csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_t_mode__SWIG_0(swigCPtr, (int)_mode);
  }

  public StrobeOutput_e mode() {
    return (StrobeOutput_e)csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_t_mode__SWIG_1(swigCPtr);
  }

  /// <summary>
  /// Signed byte, so the range is -128 to 127; neither accessor checks a pending native exception.
  /// </summary>
  public void intensity(sbyte _intensity) {
    csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_t_intensity__SWIG_0(swigCPtr, _intensity);
  }

  public sbyte intensity() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_t_intensity__SWIG_1(swigCPtr);
  }

}

}
