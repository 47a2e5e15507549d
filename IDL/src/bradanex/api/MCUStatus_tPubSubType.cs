/*
 * Adapts a native FastDDS topic data type for MCUStatus_t samples to the managed
 * FastDDS.TopicDataType base. Each override passes the stored native handle and raw sample or
 * payload pointers to a matching P/Invoke entry point in csharp_fastdds_idlPINVOKE. Ownership of
 * the native object rests on the flag shared with the base class: the public constructor creates
 * an owned instance, Dispose deletes it only while owned, and swigRelease hands it to the caller.
 * Calls that can fail natively check the pending-exception slot afterwards and rethrow in managed
 * code.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class MCUStatus_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the native object as this derived type, kept apart from the base's upcast pointer;
  /// the HandleRef also keeps this wrapper reachable for the length of each native call.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by the upcast call, because a base-class pointer can
  /// differ from the derived one, while this class keeps the original; cMemoryOwn decides whether
  /// Dispose later deletes the native object.
  /// </summary>
  internal MCUStatus_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MCUStatus_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so native code receives a null pointer instead of a
    // managed null reference.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Only an owning wrapper may give up its object; clearing the flag before Dispose keeps the
  /// native object alive, and the returned handle stays valid although this wrapper's own handle is
  /// zeroed.
  /// </summary>
  internal static HandleRef swigRelease(MCUStatus_tPubSubType obj) {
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
    // Clearing the flag before the delete call, under the lock, means repeated Dispose calls
    // delete the native object at most once; a non-owning wrapper just drops its handle, and the
    // base is disposed either way.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_MCUStatus_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public MCUStatus_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_MCUStatus_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Native errors are stored as pending rather than thrown across the interop boundary, so this
    // check turns one into a managed exception before the result is returned.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is passed as its integer value, and no pending-exception check
    // follows this call.
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Four overloads key an instance either from a serialized payload or from a raw sample pointer,
  /// each with and without force_md5, and each maps to its own numbered native entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // The returned raw pointer is neither owned nor tracked by this wrapper.
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.bradanex_api_MCUStatus_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
