namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Describes the GeoTransform message type to the bus. Every TopicDataType hook is forwarded to a
/// native type object, which this wrapper may or may not own.
/// </summary>
public class GeoTransformPubSubType : FastDDS.TopicDataType {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the upcast pointer, while this class keeps the original one. Each side
  /// then hands the native calls the pointer form it expects.
  /// </summary>
  internal GeoTransformPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(GeoTransformPubSubType obj) {
    // A null wrapper maps to a zero handle rather than throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership of the native object to the caller. The owned flag is cleared before
  /// Dispose, so Dispose drops the pointer without deleting it. Throws if this wrapper does not own
  /// the memory.
  /// </summary>
  internal static HandleRef swigRelease(GeoTransformPubSubType obj) {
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
  /// Runs under a lock and zeroes the handle, so a second Dispose does nothing. The native object
  /// is deleted only while it is owned, and the base is disposed last.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_GeoTransformPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public GeoTransformPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_GeoTransformPubSubType(), true) {
  }

  public override bool serialize(global::System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // The native side leaves an exception pending instead of throwing across the boundary. It has
    // to be rethrown straight after the call, or it would surface on some later, unrelated call.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(global::System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Keys can come from an already serialized payload or from a sample still in native memory.
  /// force_md5 is passed through unchanged.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A sample made here must be released with delete_data on this same type.
  /// </summary>
  public override global::System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(global::System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation()  {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded()  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation)  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(global::System.IntPtr memory)  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_GeoTransformPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
