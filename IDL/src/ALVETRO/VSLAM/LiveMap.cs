/*
 * Wraps a native LiveMap message behind a HandleRef so managed code can create it, read its fields
 * and free it. The handle swigCPtr and the flag swigCMemOwn together decide whether disposal
 * deletes the native object. The public constructor allocates a message and owns it, while the
 * internal one adopts a pointer with whatever ownership its caller states. The field accessors
 * return views that borrow this object's native memory, so the LiveMap has to outlive them.
 * Dispose, the finalizer and swigRelease all end in Dispose(bool), which zeroes the handle so that
 * later calls do nothing.
 */
namespace IDL.ALVETRO.VSLAM {

public class LiveMap : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LiveMap(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(LiveMap obj) {
    // A null wrapper becomes a zero handle, so native calls receive a null pointer and no
    // NullReferenceException is thrown here.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(LiveMap obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      // Ownership is dropped before the call below, so that Dispose skips the native delete and
      // the returned pointer stays valid for whoever takes it over.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~LiveMap() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Once the handle is zero, a second Dispose or a late finalizer finds nothing to do.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveMap(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public LiveMap() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveMap__SWIG_0(), true) {
  }

  public IDL.double_vector points_xyz() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.double_vector(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMap_points_xyz__SWIG_1(swigCPtr), false);
  }

  public IDL.uint8_t_vector colors_rgb() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.uint8_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMap_colors_rgb__SWIG_1(swigCPtr), false);
  }

  public IDL.double_16_array H_frame_0() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.double_16_array(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMap_H_frame_0__SWIG_1(swigCPtr), false);
  }

  public int num_points() {
    // The count is copied out as a plain int, so unlike the views above it stays valid after the
    // message is freed.
    int ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMap_num_points__SWIG_1(swigCPtr);
    return ret;
  }

}

}
