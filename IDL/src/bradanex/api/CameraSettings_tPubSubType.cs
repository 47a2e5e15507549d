/*
 * Gives FastDDS a managed TopicDataType for CameraSettings_t. Serializing, deserializing, sizing,
 * keying and sample allocation are all forwarded to native entry points on
 * csharp_fastdds_idlPINVOKE. After most forwarding calls, a pending native exception is rethrown
 * on the managed side. The native pointer is stored twice: upcast in the base class and as-is in
 * swigCPtr. swigCMemOwn decides whether Dispose frees the native object, and swigRelease lets a
 * caller take that ownership instead.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class CameraSettings_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native pointer for this type. The HandleRef keeps the wrapper reachable for the length of each
  /// native call. It becomes a zero handle once disposed.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the upcast pointer; this class keeps the original. With cMemoryOwn true,
  /// Dispose deletes the native object.
  /// </summary>
  internal CameraSettings_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null becomes a zero handle, so a missing wrapper can still be passed to native code.
  /// </summary>
  internal static HandleRef getCPtr(CameraSettings_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Ownership moves out of the wrapper. The flag is cleared first so Dispose does not delete, and
  /// the pointer returned stays usable by the caller. Throws if nothing is owned; null gives a zero
  /// handle.
  /// </summary>
  internal static HandleRef swigRelease(CameraSettings_tPubSubType obj) {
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
    // The lock prevents a double native delete when Dispose runs on two threads. Clearing the flag
    // before deleting, and zeroing the handle afterwards, make a repeated call reach only
    // base.Dispose.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_CameraSettings_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The sample travels as a raw native pointer; the representation id is cast to int for the
    // native signature.
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Exceptions raised natively are held as pending and rethrown here, before ret is returned.
    // deserialize and each compute_key overload repeat this check.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this call, unlike serialize.
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Entry points _0 to _3 cover the four overloads: a serialized payload or a raw sample as input,
  /// each with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The pointer refers to a native sample and has no managed owner. delete_data on this type
  /// accepts it back.
  /// </summary>
  public override System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(System.IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_tPubSubType_construct_sample(swigCPtr, memory);
  }

  /// <summary>
  /// Allocates a new native object owned by this wrapper, so Dispose will free it.
  /// </summary>
  public CameraSettings_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_tPubSubType(), true) {
  }

}

}
