/*
 * Registers AutoGainSettings_t as a Fast DDS topic data type from C#, forwarding every middleware
 * callback (serialization, size calculation, key computation, sample creation, deletion and
 * construction, and type-object registration) to its native implementation in
 * csharp_fastdds_idlPINVOKE. Managed arguments are turned into HandleRefs with getCPtr, and the
 * held pointer is sent along with every call. After calls that can fail natively,
 * SWIGPendingException is checked and any recorded exception is rethrown. Ownership of the native
 * object decides whether Dispose deletes it, and swigRelease gives that ownership away.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class AutoGainSettings_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native pointer to this derived type; it becomes zero after Dispose, and later calls would pass
  /// that zero pointer to native code.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast address goes to the base constructor so that base and derived wrappers refer to one
  /// native object.
  /// </summary>
  internal AutoGainSettings_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AutoGainSettings_tPubSubType obj) {
    // Null becomes a zero HandleRef, letting callers pass an absent wrapper to native code.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Releases ownership to the caller: the flag is turned off before Dispose, so the object
  /// survives and its pointer is returned. A wrapper that does not own its memory throws; null
  /// returns a zero pointer.
  /// </summary>
  internal static HandleRef swigRelease(AutoGainSettings_tPubSubType obj) {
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
    // Serialises disposal so the owned native object cannot be deleted twice by concurrent calls.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Ownership is dropped before deleting, so any later Dispose finds nothing to free.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_AutoGainSettings_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a new native type object owned by this wrapper.
  /// </summary>
  public AutoGainSettings_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoGainSettings_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native exception is stored rather than crossing the boundary, and it is raised here
    // instead of returning ret.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    // Same rethrow as in serialize, done after deserializing into the native sample at data.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this size call.
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The payload-based overloads compute the instance key from serialized bytes; force_md5 is
  /// handed to native code as is.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The data-based overloads compute the key from a native sample pointer instead of a payload.
  /// </summary>
  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Gives back an unwrapped native sample; release it with delete_data on this same object.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Constructs a sample in memory the caller provides; the managed side checks neither size nor
  /// alignment.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoGainSettings_tPubSubType_construct_sample(swigCPtr, memory);
  }
}

}
