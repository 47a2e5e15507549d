/*
 * Wraps one native per-frame camera metadata record (serial id, microsecond timestamp, frame
 * number, exposure, gain, calibration and a body_T_cam transform) in a managed object that can be
 * passed around through IRTPSData. Each accessor passes the native handle in swigCPtr to a
 * csharp_fastdds_idlPINVOKE entry point. Calls that can fail then check the pending-exception slot
 * and rethrow it in managed code. The swigCMemOwn flag is read by Dispose, the finalizer and
 * swigRelease, so the native delete runs at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

public class ImageMetaData_t : IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Pairs the native pointer with this wrapper so the wrapper stays reachable during each P/Invoke
  /// call. It is reset to a zero handle once disposed.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native record. The nested-object getters below
  /// build their wrappers with false.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn decides whether a later Dispose frees cPtr, so pass false for memory owned
  /// elsewhere.
  /// </summary>
  internal ImageMetaData_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ImageMetaData_t obj) {
    // A null wrapper maps to a zero handle. Passing null to a setter or to the copy constructor
    // therefore sends a null pointer to the native side instead of throwing here.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Moves ownership out of this wrapper. It throws if the wrapper does not own the memory.
  /// Otherwise it clears the flag first, so Dispose only zeroes the handle without deleting, and
  /// then returns the original handle. A null argument yields a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ImageMetaData_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
    }
  }

  ~ImageMetaData_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock stops Dispose and the finalizer from both running the delete. After the first pass
    // the handle is zero, so later calls do nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImageMetaData_t(swigCPtr);
        }
        // The handle is cleared even for non-owning wrappers, so any accessor called afterwards
        // passes a null pointer.
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  /// <summary>
  /// Creates a fresh native record owned by this wrapper.
  /// </summary>
  public ImageMetaData_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImageMetaData_t__SWIG_0(), true) {
  }

  public ImageMetaData_t(ImageMetaData_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImageMetaData_t__SWIG_1(ImageMetaData_t.getCPtr(x)), true) {
    // Native failures are recorded instead of thrown across the boundary, and this check turns
    // them into a managed exception.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void serial_id(fixed_string_100 _serial_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public fixed_string_100 serial_id() {
    // The returned wrapper is built with cMemoryOwn false, so disposing it never frees native
    // memory.
    fixed_string_100 ret = new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_serial_id__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void date_time_us(long _date_time_us) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_date_time_us__SWIG_0(swigCPtr, _date_time_us);
  }

  public long date_time_us() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_date_time_us__SWIG_1(swigCPtr);
    return ret;
  }

  public void frame_id(int _frame_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_frame_id__SWIG_0(swigCPtr, _frame_id);
  }

  public int frame_id() {
    int ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_frame_id__SWIG_1(swigCPtr);
    return ret;
  }

  public void exposure_us(int _exposure_us) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_exposure_us__SWIG_0(swigCPtr, _exposure_us);
  }

  public int exposure_us() {
    int ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_exposure_us__SWIG_1(swigCPtr);
    return ret;
  }

  public void gain_db(int _gain_db) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_gain_db__SWIG_0(swigCPtr, _gain_db);
  }

  public int gain_db() {
    int ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_gain_db__SWIG_1(swigCPtr);
    return ret;
  }

  public void calibration(CameraCalibration_t _calibration) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_calibration__SWIG_0(swigCPtr, CameraCalibration_t.getCPtr(_calibration));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public CameraCalibration_t calibration() {
    CameraCalibration_t ret = new CameraCalibration_t(csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_calibration__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void body_T_cam(Transform_t _body_T_cam) {
    csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_body_T_cam__SWIG_0(swigCPtr, Transform_t.getCPtr(_body_T_cam));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public Transform_t body_T_cam() {
    Transform_t ret = new Transform_t(csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_body_T_cam__SWIG_2(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Sets serial_id from a managed string. A native failure is rethrown the same way as in the
  /// fixed_string_100 setter.
  /// </summary>
  public void serial_id(string value)
  {
	csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_t_serial_id__SWIG_3(this.swigCPtr, value);
	if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending)
	{
		throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
	}
}
}

}
