/*
 * Wraps the native Fast DDS topic data type for VehicleProgression, letting the middleware
 * serialize, deserialize, size, key and allocate its samples from managed code. Every override
 * forwards swigCPtr and the raw sample or payload pointers to its own csharp_fastdds_idlPINVOKE
 * function. The inherited swigCMemOwn flag decides whether disposal frees the native object, and
 * swigRelease gives up that ownership without freeing it.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;

public class VehicleProgressionPubSubType : global::FastDDS.TopicDataType {
  /// <summary>
  /// Holds the native pointer typed as this class. The base constructor receives the upcast form,
  /// and both address one native object.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// When cMemoryOwn is true, this wrapper is responsible for deleting the native object on
  /// Dispose.
  /// </summary>
  internal VehicleProgressionPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null becomes a zero handle, so the native side gets a null pointer instead of the managed side
  /// throwing.
  /// </summary>
  internal static HandleRef getCPtr(VehicleProgressionPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives ownership away. It throws if the object is not owned, clears the flag so the Dispose
  /// call does not delete, and returns the handle. Null gives a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(VehicleProgressionPubSubType obj) {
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

  /// <summary>
  /// The lock serializes finalizer and explicit disposal. Once the handle is zero, repeat calls
  /// skip the block, and the flag is cleared before the delete so the object is freed at most once.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleProgressionPubSubType(swigCPtr);
        }
        // The handle is reset even when the object was not owned, leaving no pointer behind.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Because the flag is inherited, the base already sees ownership cleared.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native instance that this wrapper owns.
  /// </summary>
  public VehicleProgressionPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleProgressionPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, global::FastDDS.SerializedPayload_t payload, global::FastDDS.DataRepresentationId_t data_representation) {
    // The enum is cast to int for the native call.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_serialize(swigCPtr, data, global::FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native error surfaces as a pending exception that is rethrown here, so ret is returned
    // only on success.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Writes the decoded payload into the sample at data. Errors are rethrown the same way as in
  /// serialize.
  /// </summary>
  public override bool deserialize(global::FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_deserialize(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, global::FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// There are four compute_key variants: from a payload or from a sample pointer, each with or
  /// without force_md5. Each maps to a distinct native function and fills ihandle.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_0(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_1(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_2(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_3(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned sample pointer is native memory, so pair it with delete_data on this type.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(global::FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Constructs a sample in place in memory the caller supplies.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleProgressionPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
