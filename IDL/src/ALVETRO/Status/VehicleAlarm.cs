/*
 * Wraps a native vehicle alarm message whose description is a fixed_string_255. The wrapper owns
 * the message when built with the public constructor. description() hands out a wrapper onto the
 * text inside the message rather than a separate object.
 */
namespace IDL.ALVETRO.Status {

public class VehicleAlarm : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VehicleAlarm(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(VehicleAlarm obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Ownership leaves with the returned handle: the flag is cleared before Dispose, so Dispose
  /// zeroes the field but does not delete.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(VehicleAlarm obj) {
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

  ~VehicleAlarm() {
    Dispose(false);
  }

  /// <summary>
  /// Runs the owning cleanup now and then stops the finalizer, which would otherwise call
  /// Dispose(false).
  /// </summary>
  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleAlarm(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Becomes IntPtr.Zero after Dispose. A raw IntPtr, unlike the HandleRef field, does not keep
  /// this wrapper reachable.
  /// </summary>
  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public VehicleAlarm() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleAlarm__SWIG_0(), true) {
  }



  /// <summary>
  /// Each call builds a new wrapper over the same native text, created with ownership false.
  /// </summary>
  public IDL.fixed_string_255 description() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleAlarm_description__SWIG_1(swigCPtr), false);
  }

}

}
