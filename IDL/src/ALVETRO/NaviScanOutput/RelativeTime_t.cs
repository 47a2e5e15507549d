/*
 * Wraps a native relative-time record whose only field is a millisecond count, held behind a
 * HandleRef. Milliseconds has two overloads: with an argument it writes the count, and without one
 * it reads the count back. Both overloads go through csharp_fastdds_idlPINVOKE with swigCPtr, so
 * they must run before Dispose. Ownership follows swigCMemOwn: only an owning wrapper deletes the
 * record, and it does so once.
 */
namespace IDL.ALVETRO.NaviScanOutput {

public class RelativeTime_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal RelativeTime_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(RelativeTime_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(RelativeTime_t obj) {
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

  ~RelativeTime_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_RelativeTime_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public RelativeTime_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_RelativeTime_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The count is a ulong, so it cannot be negative. For example, passing 1500 and then calling
  /// Milliseconds() returns 1500.
  /// </summary>
  public void Milliseconds(ulong _Milliseconds) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_0(swigCPtr, _Milliseconds);
  }

  /// <summary>
  /// Reads the value currently stored in the native record, so it reflects writes made through any
  /// other wrapper that points at the same record.
  /// </summary>
  public ulong Milliseconds() {
    ulong ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_1(swigCPtr);
    return ret;
  }

}

}
