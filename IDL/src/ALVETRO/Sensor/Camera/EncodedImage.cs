/*
 * Wraps a native encoded camera image. The default constructor allocates the image natively and
 * owns it, while the internal constructor can wrap native memory with or without ownership. All
 * disposal paths reach Dispose(bool), which deletes only when owned and then zeroes the handle.
 */
namespace IDL.ALVETRO.Sensor.Camera {

public partial class EncodedImage : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True while this wrapper must delete the native image; cleared by swigRelease and by the first
  /// owning Dispose.
  /// </summary>
  protected bool swigCMemOwn;

  internal EncodedImage(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(EncodedImage obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(EncodedImage obj) {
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

  ~EncodedImage() {
    Dispose(false);
  }

  /// <summary>
  /// SuppressFinalize follows, so the finalizer does not run Dispose(false) again on an object
  /// already disposed.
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera_EncodedImage(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns IntPtr.Zero once disposed.
  /// </summary>
  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public EncodedImage() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_EncodedImage__SWIG_0(), true) {
  }

}

}
