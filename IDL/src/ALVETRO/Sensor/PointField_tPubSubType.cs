/*
 * Adapts the native type support for PointField_t samples to the FastDDS TopicDataType base. The
 * middleware sizes, serializes, deserializes, keys, creates and deletes samples through overrides,
 * and each forwards to one native call. Samples are raw IntPtr pointers to native memory, such as
 * one from create_data or from PointField_t.GetHandle. The base holds an upcast pointer and this
 * class keeps the derived one. Disposal deletes through the derived pointer when owned, then hands
 * off to the base.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointField_tPubSubType : global::FastDDS.TopicDataType {
  /// <summary>
  /// This is the derived-type pointer used by every native call in this class; the upcast copy
  /// belongs to the base.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted to its own native type and stores the ownership flag
  /// that this class reads as swigCMemOwn.
  /// </summary>
  internal PointField_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointField_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object to the caller by clearing ownership before Dispose. It throws if
  /// nothing is owned.
  /// </summary>
  internal static HandleRef swigRelease(PointField_tPubSubType obj) {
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

  /// <summary>
  /// Clears swigCMemOwn before deleting through the derived pointer, so base.Dispose sees the flag
  /// already false.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointField_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
      // This sits outside the zero-handle check, so the base cleanup runs on every Dispose.
      base.Dispose(disposing);
    }
  }

  public PointField_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointField_tPubSubType(), true) {
  }

  /// <summary>
  /// Serializes the sample at data into payload, with the representation enum passed as int. A
  /// pending native exception takes precedence over the returned bool.
  /// </summary>
  public override bool serialize(global::System.IntPtr data, global::FastDDS.SerializedPayload_t payload, global::FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_serialize(swigCPtr, data, global::FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// data must address an existing sample, for example one from create_data; the payload is decoded
  /// into it.
  /// </summary>
  public override bool deserialize(global::FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_deserialize(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(global::System.IntPtr data, global::FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this call, unlike serialize and deserialize.
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// The first of four compute_key overloads: payload or sample pointer, each with and without
  /// force_md5, each writing the key into ihandle.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_0(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The payload form without the force_md5 argument, using its own native entry.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_1(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Keys a sample already in memory rather than a serialized payload.
  /// </summary>
  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_2(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The sample-pointer form without force_md5.
  /// </summary>
  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_3(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned memory is native and untracked by the garbage collector; delete_data on this type
  /// releases it.
  /// </summary>
  public override global::System.IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(global::System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_delete_data(swigCPtr, data);
  }

  /// <summary>
  /// This and the queries below just forward to native code, with no pending-exception check.
  /// </summary>
  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(global::FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum crosses the boundary as int.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Constructs a sample in memory the caller already holds, so no allocation happens here.
  /// </summary>
  public override bool construct_sample(global::System.IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointField_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
