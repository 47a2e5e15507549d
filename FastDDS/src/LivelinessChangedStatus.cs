/*
 * Wraps a native LivelinessChangedStatus that holds four int counters. Each counter is read and
 * written through fastddsPINVOKE on every access, and nothing is cached in managed memory. Unlike
 * wrappers built from an existing pointer, the public constructor creates the native object itself
 * and owns it. Dispose or the finalizer therefore deletes it once and then zeroes the handle.
 */
namespace FastDDS {

public class LivelinessChangedStatus : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LivelinessChangedStatus(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(LivelinessChangedStatus obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(LivelinessChangedStatus obj) {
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

  ~LivelinessChangedStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock stops two threads disposing at once from both seeing an owned, non-zero handle and
    // deleting it twice.
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          // Clearing the flag before the delete call means any later Dispose finds nothing left to
          // free.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_LivelinessChangedStatus(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Passes true, so this wrapper owns the new native object and must be disposed or finalized to
  /// free it.
  /// </summary>
  public LivelinessChangedStatus() : this(fastddsPINVOKE.new_LivelinessChangedStatus(), true) {
  }

  public int alive_count {
    set {
      fastddsPINVOKE.LivelinessChangedStatus_alive_count_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.LivelinessChangedStatus_alive_count_get(swigCPtr);
    }
  }

  public int not_alive_count {
    set {
      fastddsPINVOKE.LivelinessChangedStatus_not_alive_count_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.LivelinessChangedStatus_not_alive_count_get(swigCPtr);
    }
  }

  /// <summary>
  /// This value is only stored and returned. Nothing here keeps it equal to the difference between
  /// successive alive_count values.
  /// </summary>
  public int alive_count_change {
    set {
      fastddsPINVOKE.LivelinessChangedStatus_alive_count_change_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.LivelinessChangedStatus_alive_count_change_get(swigCPtr);
    }
  }

  public int not_alive_count_change {
    set {
      fastddsPINVOKE.LivelinessChangedStatus_not_alive_count_change_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.LivelinessChangedStatus_not_alive_count_change_get(swigCPtr);
    }
  }

}

}
