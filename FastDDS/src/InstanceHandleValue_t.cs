/*
 * Wraps a native instance handle value, giving raw byte-pointer access for writing or reading,
 * plus has_been_set and clear. All of these are answered by native calls, so no state lives in the
 * wrapper beyond the handle and the ownership flag. Disposal deletes the native value only when
 * owned, then zeroes the handle.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class InstanceHandleValue_t : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposal must delete the native value.
  /// </summary>
  protected bool swigCMemOwn;

  internal InstanceHandleValue_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(InstanceHandleValue_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(InstanceHandleValue_t obj) {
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

  ~InstanceHandleValue_t() {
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
          fastddsPINVOKE.delete_InstanceHandleValue_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns null when native gives zero; otherwise the byte pointer is wrapped with ownership
  /// false.
  /// </summary>
  public SWIGTYPE_p_unsigned_char write_pointer_cast() {
    IntPtr cPtr = fastddsPINVOKE.InstanceHandleValue_t_write_pointer_cast(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  /// <summary>
  /// Same wrapping as write_pointer_cast, but through the native read accessor.
  /// </summary>
  public SWIGTYPE_p_unsigned_char read_pointer_cast() {
    IntPtr cPtr = fastddsPINVOKE.InstanceHandleValue_t_read_pointer_cast(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  public bool has_been_set() {
    // The answer comes from the native object on every call; nothing is cached in this wrapper.
    return fastddsPINVOKE.InstanceHandleValue_t_has_been_set(swigCPtr);
  }

  public void clear() {
    fastddsPINVOKE.InstanceHandleValue_t_clear(swigCPtr);
  }

  public InstanceHandleValue_t() : this(fastddsPINVOKE.new_InstanceHandleValue_t(), true) {
  }

}

}
