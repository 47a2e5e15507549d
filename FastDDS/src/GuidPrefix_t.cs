/*
 * Wraps a native GUID prefix using the usual HandleRef ownership scheme, and returns its text form
 * from the native side.
 */
namespace FastDDS {

public class GuidPrefix_t : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal GuidPrefix_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(GuidPrefix_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out. It requires that this wrapper owns the memory, and it leaves the
  /// wrapper disposed with a zero handle while the returned pointer stays valid.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(GuidPrefix_t obj) {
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

  ~GuidPrefix_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock makes checking and resetting the handle one step, so the finalizer and an explicit
  /// Dispose cannot both delete.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_GuidPrefix_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

/// <summary>
  /// The prefix bytes in hex, separated by dots.
  /// </summary>
  public override string ToString() {
    // The string is formatted on the native side on every call; nothing is stored in the wrapper.
    return fastddsPINVOKE.GuidPrefix_t_ToString(swigCPtr);
  }

}

}
