/*
 * Wraps a native orientation record of three float fields behind a managed handle, so C# code can
 * create, read, write and free it. Every accessor passes swigCPtr to csharp_fastdds_idlPINVOKE, so
 * the handle must still be live when an accessor runs. swigCMemOwn decides who frees the native
 * memory. Dispose, the finalizer and swigRelease all go through Dispose(bool), which deletes only
 * while that flag is set and then zeroes the handle.
 */
namespace IDL.ALVETRO.Geometry {

public class Orientation32f_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object. Views handed out by a containing
  /// pose are built with false.
  /// </summary>
  protected bool swigCMemOwn;

  internal Orientation32f_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Orientation32f_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(Orientation32f_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      // Cleared before Dispose so the native object survives and the returned pointer stays valid
      // for its new owner.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~Orientation32f_t() {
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
          // Cleared before the delete call, so a second Dispose or the finalizer can never free
          // the same memory twice.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Orientation32f_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public Orientation32f_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Orientation32f_t__SWIG_0(), true) {
  }

  public void Roll(float _Roll) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_0(swigCPtr, _Roll);
  }

  public float Roll() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_1(swigCPtr);
    return ret;
  }

  public void Pitch(float _Pitch) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_0(swigCPtr, _Pitch);
  }

  public float Pitch() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_1(swigCPtr);
    return ret;
  }

  public void Yaw(float _Yaw) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_0(swigCPtr, _Yaw);
  }

  public float Yaw() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_1(swigCPtr);
    return ret;
  }

}

}
