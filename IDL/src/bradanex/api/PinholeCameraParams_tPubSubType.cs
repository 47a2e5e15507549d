/*
 * Gives managed FastDDS code a TopicDataType for PinholeCameraParams_t samples backed by a native
 * object. Serialization, size calculation, key computation, sample allocation and type
 * registration are each delegated to the native entry point for this type, always with the handle
 * stored at construction. The public constructor allocates and owns the native object; Dispose
 * frees it only while the ownership flag is set, and swigRelease clears that flag to hand the
 * pointer to someone else. Native failures are carried back through the pending-exception slot and
 * rethrown after the calls that check it.
 */
namespace IDL.bradanex.api {

using System;
using System.Runtime.InteropServices;

public class PinholeCameraParams_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Holds the derived-type native pointer, while the base class keeps the upcast one; wrapping
  /// this object in the HandleRef keeps it from being collected during a native call.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Upcasting before the base call gives the base a correct base-class pointer even where it
  /// differs from the derived address; cMemoryOwn then governs deletion in Dispose.
  /// </summary>
  internal PinholeCameraParams_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PinholeCameraParams_tPubSubType obj) {
    // Yields a zero handle for a null wrapper so native functions receive a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PinholeCameraParams_tPubSubType obj) {
    if (obj != null) {
      // Throwing here keeps a non-owning wrapper from passing on an object it was never
      // responsible for deleting.
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // The flag must be cleared before Dispose runs, or Dispose would delete the object whose
      // pointer is being returned.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // Under the lock, the flag is cleared before the native delete and the handle is zeroed
    // afterwards, so a second Dispose finds a zero handle and skips deletion; the base Dispose
    // still runs each time.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_PinholeCameraParams_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PinholeCameraParams_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_PinholeCameraParams_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Native code stores an error as pending instead of throwing through the interop layer; it is
    // rethrown here before the result reaches the caller.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this call, unlike serialize and deserialize.
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Overload 0 of four: keys from a serialized payload with an explicit force_md5 flag; overload 1
  /// below omits the flag, and overloads 2 and 3 take a raw sample pointer instead of a payload.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    // The data pointer is passed through unchanged; this wrapper keeps no record of samples it
    // created.
    csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is cast to its integer value for the native call.
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(IntPtr memory) {
    // memory is handed to native code as a raw pointer; this method neither allocates nor frees
    // it.
    return csharp_fastdds_idlPINVOKE.bradanex_api_PinholeCameraParams_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
