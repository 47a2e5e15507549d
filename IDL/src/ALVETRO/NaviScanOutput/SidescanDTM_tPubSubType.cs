/*
 * Implements FastDDS.TopicDataType for SidescanDTM_t by forwarding each override to a native
 * function, with this wrapper's handle as the first argument. Samples cross the boundary as raw
 * IntPtr values. create_data allocates a native sample and delete_data frees it, while
 * construct_sample builds one in memory the caller supplies. serialize and deserialize move data
 * between a sample and a SerializedPayload_t, and calculate_serialized_size reports the size for a
 * chosen representation. Ownership and disposal follow the same owned-handle pattern as the
 * sequence wrappers.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class SidescanDTM_tPubSubType : FastDDS.TopicDataType {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer and this class keeps the original one; cMemoryOwn decides
  /// whether Dispose deletes the native object.
  /// </summary>
  internal SidescanDTM_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SidescanDTM_tPubSubType obj) {
    // A null wrapper becomes a zero handle, so native code gets a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanDTM_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Ownership is cleared before Dispose so the native object survives and the returned pointer
      // stays usable.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      // The lock and the zero check make repeated Dispose calls harmless; the native delete
      // happens only while owned.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// An instance made here owns its native object and deletes it on Dispose.
  /// </summary>
  public SidescanDTM_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is cast to int for the native call; ret is computed first, but a
    // pending native error is thrown instead of returned.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    // Fills the sample at data from payload; a native error surfaces as an exception instead of a
    // false result.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // Size depends on the representation passed, so compute it with the same value later given to
    // serialize.
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    // Four overloads take the key source either from a serialized payload or from a sample
    // pointer, each with or without force_md5; ihandle is passed as a native handle so the result
    // lands in it.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // The returned pointer is a native sample that this wrapper does not track; pair it with
    // delete_data on the same type.
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    // The answer can differ per representation, so the enum is passed through as an int.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    // memory is supplied by the caller; the bool reports whether the native side built a sample
    // there.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
