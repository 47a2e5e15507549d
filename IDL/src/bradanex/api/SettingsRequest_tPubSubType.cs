/*
 * Wraps a native Fast DDS topic data type for SettingsRequest_t so the middleware can serialize,
 * deserialize, size, key and allocate samples through managed code. Each override forwards to a
 * native function along with the held pointer. The calls that can fail natively rethrow any
 * pending error as a managed exception. Lifetime depends on the base's ownership flag: the public
 * constructor creates and owns a native object, Dispose frees it at most once, and swigRelease
 * hands the raw pointer to a new owner.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class SettingsRequest_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native address of this object as its own type, while the base receives the upcast address, so
  /// the two can differ. HandleRef keeps this wrapper reachable during each native call.
  /// </summary>
  private HandleRef swigCPtr;

  internal SettingsRequest_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SettingsRequest_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so native code receives a null pointer and this call
    // does not throw.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to the caller and throws if this wrapper does not own the object. The flag
  /// is cleared before Dispose so Dispose skips the native delete. The pointer is captured first
  /// because Dispose zeroes the field.
  /// </summary>
  internal static HandleRef swigRelease(SettingsRequest_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock and the zero check turn a repeated or concurrent Dispose into a no-op. Clearing the
    // flag before deleting means the native object is freed only once.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_SettingsRequest_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native object owned by this wrapper, so disposing the wrapper deletes it.
  /// </summary>
  public SettingsRequest_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SettingsRequest_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is cast to int to cross the native boundary. An error raised in
    // native code is stored and rethrown here once the call returns.
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads differ only in their source, a serialized payload or a raw
  /// sample pointer, and in whether force_md5 is passed. Each one forwards to its own native entry
  /// point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // The returned sample pointer is released with delete_data on this same type instance.
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_SettingsRequest_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
