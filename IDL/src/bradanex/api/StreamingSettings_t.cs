/*
 * Wraps a native StreamingSettings_t pointer and an ownership flag that all members share. The
 * public constructor produces an owning wrapper. getCPtr lends the pointer without any change,
 * while swigRelease and Dispose both zero the wrapper's handle. Only Dispose on an owned pointer
 * calls delete_bradanex_api_StreamingSettings_t.
 */
namespace IDL.bradanex.api {

public class StreamingSettings_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// Protected, so subclasses can read or change ownership.
  /// </summary>
  protected bool swigCMemOwn;

  internal StreamingSettings_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(StreamingSettings_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// For example, on an owned wrapper it returns the handle, leaves swigCMemOwn false and swigCPtr
  /// zero, and the native object survives. A second call then throws.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(StreamingSettings_t obj) {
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

  ~StreamingSettings_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Locks the wrapper, so only one caller at a time checks and clears the handle.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_StreamingSettings_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns zero after Dispose or swigRelease.
  /// </summary>
  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public StreamingSettings_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_StreamingSettings_t__SWIG_0(), true) {
  }

}

}
