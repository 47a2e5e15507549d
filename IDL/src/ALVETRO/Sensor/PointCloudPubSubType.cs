/*
 * Adapts the native type support for point cloud samples to the FastDDS TopicDataType base. Each
 * overridable method forwards to one native call, so the middleware can create, size, serialize,
 * deserialize and key samples. Samples travel as raw IntPtr pointers to native memory, such as one
 * from create_data or from PointCloud.GetHandle, not as managed objects. The constructor gives the
 * base an upcast pointer and keeps the derived pointer here, so two handles name one native
 * object. Dispose deletes through the derived pointer, then lets the base clear its own handle.
 */
namespace IDL.ALVETRO.Sensor {

using System;
using System.Runtime.InteropServices;

public class PointCloudPubSubType : global::FastDDS.TopicDataType {
  /// <summary>
  /// This pointer is typed as the derived native class and is the one every call below uses; the
  /// base keeps its own upcast copy.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast converts the pointer to the base class's native type before the base stores it. The
  /// ownership flag swigCMemOwn is declared in the base, which is why it is read and written here
  /// without a local declaration.
  /// </summary>
  internal PointCloudPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PointCloudPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to the caller by clearing the flag before Dispose, so the native object
  /// survives. It throws if this wrapper never owned it.
  /// </summary>
  internal static HandleRef swigRelease(PointCloudPubSubType obj) {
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
  /// Deletes through the derived pointer when owned, clearing swigCMemOwn first, so base.Dispose
  /// later sees the flag already false.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_PointCloudPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
      // This sits outside the zero-handle check, so the base's own cleanup runs even when this
      // handle was already cleared.
      base.Dispose(disposing);
    }
  }

  public PointCloudPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_PointCloudPubSubType(), true) {
  }

  /// <summary>
  /// Writes the sample at data into payload, passing the representation enum as its int value. The
  /// bool is the native result; errors the native side records as pending exceptions are rethrown
  /// here.
  /// </summary>
  public override bool serialize(global::System.IntPtr data, global::FastDDS.SerializedPayload_t payload, global::FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_serialize(swigCPtr, data, global::FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The reverse of serialize: reads payload into the sample that data points to, so data must
  /// already address a constructed sample, for example one from create_data.
  /// </summary>
  public override bool deserialize(global::FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_deserialize(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(global::System.IntPtr data, global::FastDDS.DataRepresentationId_t data_representation) {
    // Unlike serialize and deserialize, this does not check for a pending exception, so a native
    // error does not surface here.
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// There are four compute_key overloads, each with its own native entry. They key either from a
  /// serialized payload or from a sample pointer, each with or without force_md5, and all write
  /// into ihandle.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_0(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle) {
    // The same as the payload overload above, but without the force_md5 argument.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_1(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    // Keys the sample in memory at data instead of a serialized payload.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_2(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_3(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a pointer to native memory that the garbage collector does not track. Pairing it with
  /// delete_data on this type is what releases it.
  /// </summary>
  public override global::System.IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(global::System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    // This and the calls below simply forward to native code and check no pending exception.
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(global::FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum crosses as int, as in serialize.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Builds a sample in memory the caller supplies instead of allocating, so that memory stays the
  /// caller's to manage.
  /// </summary>
  public override bool construct_sample(global::System.IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_PointCloudPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
