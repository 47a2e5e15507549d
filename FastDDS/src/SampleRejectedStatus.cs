/*
 * Exposes a status record of three fields. Every property get and set goes straight through
 * fastddsPINVOKE, and nothing is cached in the wrapper. A wrapper either owns its pointer or only
 * borrows it. An owning wrapper passes the pointer to delete_SampleRejectedStatus at most once,
 * from Dispose or the finalizer. swigRelease hands ownership to a caller and leaves the wrapper
 * empty.
 */
namespace FastDDS {

public class SampleRejectedStatus : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True when disposal must delete the object. It is cleared before deletion or on release, so
  /// deletion happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal SampleRejectedStatus(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(SampleRejectedStatus obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(SampleRejectedStatus obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      // Copied before Dispose, which zeroes swigCPtr. Ownership is cleared first, so Dispose does
      // not delete the object now handed to the caller.
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~SampleRejectedStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps an explicit Dispose and the finalizer from both deleting. The zero check
    // makes repeated calls do nothing.
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_SampleRejectedStatus(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates a new object and marks it owned, so disposing this wrapper deletes it.
  /// </summary>
  public SampleRejectedStatus() : this(fastddsPINVOKE.new_SampleRejectedStatus(), true) {
  }

  public uint total_count {
    set {
      fastddsPINVOKE.SampleRejectedStatus_total_count_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.SampleRejectedStatus_total_count_get(swigCPtr);
    }
  }

  public uint total_count_change {
    set {
      fastddsPINVOKE.SampleRejectedStatus_total_count_change_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.SampleRejectedStatus_total_count_change_get(swigCPtr);
    }
  }

  public SampleRejectedStatusKind last_reason {
    set {
      // Passed as an int. On get, the cast back accepts numbers that have no named
      // SampleRejectedStatusKind member without error.
      fastddsPINVOKE.SampleRejectedStatus_last_reason_set(swigCPtr, (int)value);
    }
    get {
      return (SampleRejectedStatusKind)fastddsPINVOKE.SampleRejectedStatus_last_reason_get(swigCPtr);
    }
  }

}

}
