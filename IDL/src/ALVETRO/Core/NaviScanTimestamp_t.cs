/*
 * Holds a native object with two int values, Seconds and Microseconds, each read and written
 * through paired overloads that forward swigCPtr to csharp_fastdds_idlPINVOKE. The public
 * constructor creates the native object and owns it. The internal constructor wraps an existing
 * pointer with ownership chosen by the caller. swigCMemOwn decides whether Dispose or the
 * finalizer deletes the object, and GetHandle exposes the raw pointer through the IRTPSData
 * interface.
 */
namespace IDL.ALVETRO.Core {

public class NaviScanTimestamp_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal NaviScanTimestamp_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(NaviScanTimestamp_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws if this wrapper is not the owner. Otherwise it clears ownership before Dispose, so the
  /// caller receives a pointer the wrapper will no longer delete.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(NaviScanTimestamp_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~NaviScanTimestamp_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Under the lock, only an owning wrapper deletes, and only once. Every wrapper then zeroes its
  /// handle, so later calls skip the block.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_NaviScanTimestamp_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns IntPtr.Zero once disposed. Calling it does not change swigCMemOwn.
  /// </summary>
  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public NaviScanTimestamp_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_NaviScanTimestamp_t__SWIG_0(), true) {
  }

  public void Seconds(int _Seconds) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_0(swigCPtr, _Seconds);
  }

  public int Seconds() {
    int ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_1(swigCPtr);
    return ret;
  }

  public void Microseconds(int _Microseconds) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_0(swigCPtr, _Microseconds);
  }

  public int Microseconds() {
    int ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_1(swigCPtr);
    return ret;
  }

}

}
