/*
 * Wraps a native Status message whose only field is a State_e, which the two state overloads read
 * and write. The public constructor allocates a native message and owns it. Disposal deletes that
 * message only while swigCMemOwn is true, then zeroes the handle so that repeated calls are
 * harmless.
 */
namespace IDL.ALVETRO.VSLAM {

/// <summary>
/// The state a SLAM client asks the SLAM service to take (sent on the VSLAM Status topic).
/// </summary>

public class Status : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Status(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Status obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(Status obj) {
    if (obj != null) {
      // Only an owning wrapper can pass its pointer on; a borrowing one throws rather than give
      // away memory it never held.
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

  ~Status() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        // Ownership is cleared before the native delete and the handle is zeroed after it, so a
        // later Dispose or finalizer has nothing left to free.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_Status(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public Status() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_Status__SWIG_0(), true) {
  }

  public void state(State_e _state) {
    // The enum is sent as its int value, so the native side receives the underlying number of each
    // member.
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_Status_state__SWIG_0(swigCPtr, (int)_state);
  }

  public State_e state() {
    // The cast back does no range check, so a native value that matches no State_e member still
    // comes back carrying that number.
    return (State_e)csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_Status_state__SWIG_1(swigCPtr);
  }

}

}
