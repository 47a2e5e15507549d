/*
 * Wraps a native topic data type for CameraCalibration_t, so that FastDDS can serialize,
 * deserialize, size, key and allocate samples through managed overrides of FastDDS.TopicDataType.
 * Each override passes swigCPtr and the native handles of its arguments to a matching entry point
 * on csharp_fastdds_idlPINVOKE. Several overrides then check SWIGPendingException and rethrow any
 * exception raised on the native side. The wrapper holds two views of one native pointer: the base
 * class receives the upcast pointer, and this class keeps the original in swigCPtr. swigCMemOwn
 * decides whether Dispose deletes the native object, and swigRelease hands that ownership to the
 * caller.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class CameraCalibration_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native pointer typed for this class. Pairing it with the wrapper in a HandleRef keeps the
  /// wrapper alive while a native call uses it. It is reset to a zero handle after disposal.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base is built from the upcast pointer, while swigCPtr keeps the original. cMemoryOwn true
  /// means Dispose will delete the native object.
  /// </summary>
  internal CameraCalibration_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so null can be passed through to native calls.
  /// </summary>
  internal static HandleRef getCPtr(CameraCalibration_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Clearing swigCMemOwn before Dispose skips the native delete, so the returned pointer stays
  /// live and ownership moves to the caller. Throws if the wrapper does not own the memory; null
  /// yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(CameraCalibration_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing)
  {
    // The lock keeps two concurrent Dispose calls from deleting the native object twice. The flag
    // is cleared before the delete, and zeroing the handle makes a later Dispose skip straight to
    // the base call.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_CameraCalibration_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // data is a raw pointer to a native sample; the representation enum crosses as its int value.
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native failure is stored as pending instead of crossing the boundary, and is rethrown here
    // before ret is returned. The same check follows deserialize and every compute_key overload.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike serialize, no pending-exception check follows this call.
  /// </summary>
  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads map to entry points _0 to _3 by argument shape: key from a
  /// serialized payload or from a raw sample, each with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a raw native sample pointer with no managed wrapper. delete_data is the call on this
  /// type that takes such a pointer back.
  /// </summary>
  public override System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(System.IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraCalibration_tPubSubType_construct_sample(swigCPtr, memory);
  }

  /// <summary>
  /// Creates a new native object and marks this wrapper as its owner, so Dispose deletes it.
  /// </summary>
  public CameraCalibration_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraCalibration_tPubSubType(), true) {
  }

}

}
