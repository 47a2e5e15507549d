/*
 * Wraps a native condition. Besides the shared ownership and dispose logic, it offers one downcast
 * to StatusCondition, done in native code, that fails with an exception rather than returning
 * null.
 */
namespace FastDDS {

public class Condition : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn is false for conditions obtained from a sequence, so disposing those wrappers
  /// leaves the native condition untouched.
  /// </summary>
  internal Condition(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Condition obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(Condition obj) {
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

  ~Condition() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        // Only owned conditions are deleted; a borrowed one is only detached by zeroing the
        // handle.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_Condition(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

/// <summary>
  /// Throws InvalidCastException when this condition is not a status condition.
  /// </summary>
  public StatusCondition to_status_condition() {
    // The native cast yields a zero pointer when the condition is of another kind, and the next
    // check turns that into the exception.
    global::System.IntPtr cPtr = fastddsPINVOKE.Condition_to_status_condition(swigCPtr);
    if (cPtr == global::System.IntPtr.Zero)
      throw new global::System.InvalidCastException("The condition is not a status condition.");
    // The StatusCondition wrapper is created as non-owning, so disposing it does not delete the
    // native object, which stays with whoever owns this condition.
    return new StatusCondition(cPtr, false);
  }

}

}
