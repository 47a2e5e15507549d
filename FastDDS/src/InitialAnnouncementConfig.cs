/*
 * Holds a native initial-announcement setting made of a count and a period, with both fields read
 * and written through native calls on each access. Disposal deletes the native object only when
 * this wrapper owns it, then zeroes the handle so later calls do nothing.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class InitialAnnouncementConfig : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposal must delete the native object.
  /// </summary>
  protected bool swigCMemOwn;

  internal InitialAnnouncementConfig(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(InitialAnnouncementConfig obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives up ownership and returns the handle. The flag is cleared before Dispose, so the native
  /// object survives; a non-owning wrapper throws.
  /// </summary>
  internal static HandleRef swigRelease(InitialAnnouncementConfig obj) {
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

  ~InitialAnnouncementConfig() {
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
          fastddsPINVOKE.delete_InitialAnnouncementConfig(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public uint count {
    set {
      fastddsPINVOKE.InitialAnnouncementConfig_count_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.InitialAnnouncementConfig_count_get(swigCPtr);
    } 
  }

  public Time_t period {
    set {
      // The period is passed by handle; a null value becomes a zero handle through getCPtr.
      fastddsPINVOKE.InitialAnnouncementConfig_period_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.InitialAnnouncementConfig_period_get(swigCPtr);
      // A zero pointer yields null; otherwise the period is wrapped with ownership false.
      return (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
    } 
  }

  /// <summary>
  /// Public construction creates a new native object and takes ownership of it.
  /// </summary>
  public InitialAnnouncementConfig() : this(fastddsPINVOKE.new_InitialAnnouncementConfig(), true) {
  }

}

}
