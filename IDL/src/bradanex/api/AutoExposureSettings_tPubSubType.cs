/*
 * Exposes a native Fast DDS topic data type for AutoExposureSettings_t to C#, so the middleware
 * can serialize, deserialize, size, key, allocate and construct samples of it. Each override
 * passes the held native pointer plus its arguments to a matching function in
 * csharp_fastdds_idlPINVOKE, turning managed payload and instance-handle objects into raw
 * HandleRefs through their getCPtr helpers. Calls that can fail natively check
 * SWIGPendingException right after returning and rethrow the recorded exception in managed code.
 * The native object is deleted at most once, because Dispose clears the ownership flag before
 * deleting and then zeroes the pointer.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class AutoExposureSettings_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the derived native object, kept apart from the pointer the base class holds;
  /// Dispose resets it to zero.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the upcast address so that its members act on the same native object;
  /// cMemoryOwn decides whether Dispose later deletes it.
  /// </summary>
  internal AutoExposureSettings_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(AutoExposureSettings_tPubSubType obj) {
    // A null wrapper maps to a zero pointer, so a native call receives a null pointer instead of
    // raising a managed NullReferenceException.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object over to the caller: ownership is dropped first, so the Dispose below
  /// zeroes the wrapper without deleting and the returned pointer stays valid. Throws when this
  /// wrapper never owned the memory; null yields a zero pointer.
  /// </summary>
  internal static HandleRef swigRelease(AutoExposureSettings_tPubSubType obj) {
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
    // The lock keeps two concurrent Dispose calls from both passing the non-zero check and
    // deleting twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Cleared before the native delete, so a repeated Dispose sees no ownership and skips
          // the delete.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_AutoExposureSettings_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native type object that this wrapper owns and deletes on Dispose.
  /// </summary>
  public AutoExposureSettings_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_AutoExposureSettings_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Rethrows any exception the native side recorded during serialization before ret is returned.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike serialize, no pending-exception check follows this call, so a native failure here is
  /// not rethrown.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads reach four separate native entry points; these two take an
  /// already serialized payload, the later two a native sample pointer, and the force_md5 flag is
  /// passed through unchanged.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a raw native sample pointer with no managed wrapper; delete_data on this type object
  /// is the matching release.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Passes caller-supplied raw memory straight to native code, which builds the sample in place;
  /// no size check is made on the managed side.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_AutoExposureSettings_tPubSubType_construct_sample(swigCPtr, memory);
  }
}

}
