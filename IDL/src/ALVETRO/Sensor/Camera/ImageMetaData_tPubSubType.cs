/*
 * Adapts a native topic data type for image metadata to the FastDDS.TopicDataType contract, so DDS
 * code can serialize, deserialize, size, key and allocate samples through managed overrides. Each
 * override passes swigCPtr and its raw arguments to a matching csharp_fastdds_idlPINVOKE entry
 * point, and most of them then re-throw any exception the native call left pending. The wrapper
 * holds one native pointer for its lifetime. Ownership is tracked through swigCMemOwn, and Dispose
 * or swigRelease end it, after which swigCPtr is a zero handle.
 */
namespace IDL.ALVETRO.Sensor.Camera {

using System;
using System.Runtime.InteropServices;

public class ImageMetaData_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the native object as this derived type; the base class is given the upcast pointer
  /// separately. Wrapping it in a HandleRef tied to this object keeps the managed wrapper reachable
  /// while a native call is running.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// With cMemoryOwn true, Dispose deletes the native object; with false, the native object's
  /// lifetime stays with whoever created it.
  /// </summary>
  internal ImageMetaData_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ImageMetaData_tPubSubType obj) {
    // Null maps to a zero handle, so callers can pass a missing object straight to native code.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. The flag is cleared before Dispose, so Dispose only
  /// zeroes the handle instead of deleting, and the old handle is returned. Releasing a wrapper
  /// that does not own its memory throws, so no caller can believe it took ownership.
  /// </summary>
  internal static HandleRef swigRelease(ImageMetaData_tPubSubType obj) {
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
    // The lock serializes concurrent Dispose calls. The first call zeroes swigCPtr, so later calls
    // skip the native delete and only reach base.Dispose.
    lock (this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType(swigCPtr);
        }
        // After this the wrapper can no longer reach the native object, and a repeated Dispose
        // does nothing on the native side.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native instance and takes ownership of it.
  /// </summary>
  public ImageMetaData_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // An exception recorded on the native side during the call is thrown here, so in that case the
    // returned bool never reaches the caller.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike serialize, this call is not followed by a pending-exception check; the native size is
  /// returned as is.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// The four compute_key overloads map to distinct native entry points by suffix. They work from a
  /// serialized payload or from a sample pointer, each with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The managed side neither tracks nor frees the returned raw pointer.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }
}
}
