/*
 * Wraps a native Fast DDS topic data type for LiveMap samples, routing every type operation
 * through csharp_fastdds_idlPINVOKE with the stored native handle. Serialization, deserialization
 * and key computation check SWIGPendingException after the native call and rethrow it. Sizing,
 * allocation and the query methods return the native result directly. The inherited swigCMemOwn
 * flag decides whether Dispose deletes the native object, and swigRelease transfers that duty to
 * the caller.
 */
namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

public class LiveMapPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the native object as this derived type; the base holds the upcast pointer
  /// separately.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast happens before this constructor body runs, so the base is set up first.
  /// </summary>
  internal LiveMapPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LiveMapPubSubType obj) {
    // Null becomes a zero handle, which native code sees as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Clearing the flag before Dispose leaves the native object alive for the caller, who receives
  /// the pointer. Unowned objects throw instead.
  /// </summary>
  internal static HandleRef swigRelease(LiveMapPubSubType obj) {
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
    // Locked so two Dispose calls cannot both reach the delete. The first call zeroes the handle,
    // so the second skips it.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Reset before deleting so the object is freed exactly once.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveMapPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Base cleanup runs even when this handle was already zero.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a native instance and takes ownership of it.
  /// </summary>
  public LiveMapPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveMapPubSubType(), true) {
  }

  public override bool serialize(global::System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // Native exceptions are raised here after the call, before the result is returned.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(global::System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // Returns the native size directly, with no pending-exception check.
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The payload overloads key an already serialized sample, and the pointer overloads key a live
  /// sample. Only the three-argument forms pass force_md5. The result goes into ihandle.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native sample pointer is not tracked by the garbage collector; release it with
  /// delete_data.
  /// </summary>
  public override global::System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(global::System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation()  {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded()  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation)  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Initializes a sample in memory the caller provides, unlike create_data, which allocates.
  /// </summary>
  public override bool construct_sample(global::System.IntPtr memory)  {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveMapPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
