/*
 * Wraps a native pub/sub type object for LedSettings_t so FastDDS code can serialize, deserialize,
 * size, key and construct samples from C#. Each override forwards to a LedSettings_t entry in
 * csharp_fastdds_idlPINVOKE, passing swigCPtr as the native receiver. The inherited swigCMemOwn
 * flag decides whether this wrapper deletes the native object, through Dispose, or hands it off,
 * through swigRelease.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class LedSettings_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native handle for this object. A zero handle means it has already been disposed, and Dispose
  /// then skips the native delete.
  /// </summary>
  private HandleRef swigCPtr;

  internal LedSettings_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LedSettings_tPubSubType obj) {
    // A null wrapper maps to a zero handle rather than throwing, so native code receives a null
    // pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// swigCMemOwn is cleared before Dispose runs, so Dispose only zeroes the handle and the returned
  /// pointer stays valid for its new owner. Releasing an unowned object throws instead.
  /// </summary>
  internal new static HandleRef swigRelease(LedSettings_tPubSubType obj) {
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

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Only an owning wrapper deletes the native object, and ownership is cleared first so a
        // later Dispose cannot delete it twice.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_LedSettings_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public LedSettings_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_LedSettings_tPubSubType(), true) {
  }

  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is passed as its int value to the native serializer.
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Native errors are kept as a pending exception and rethrown here, so a failure is raised as
    // an exception rather than only returned as false.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this call; the native size is returned as is.
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload and the next take a data pointer instead of a serialized payload. Only this one
  /// passes force_md5, and each calls a different native entry.
  /// </summary>
  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override System.IntPtr create_data() {
    // The returned pointer is not wrapped or tracked, so any cleanup goes through delete_data with
    // the same pointer.
    IntPtr ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(System.IntPtr memory) {
    // Native code builds the sample in the caller-supplied memory and reports success as a bool.
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_LedSettings_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}
}
