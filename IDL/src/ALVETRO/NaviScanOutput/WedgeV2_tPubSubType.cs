/*
 * Wraps a native type-support object for WedgeV2_t samples, giving FastDDS its serialization,
 * sizing, keying and sample-allocation operations. Each override passes swigCPtr and raw pointers
 * to a matching csharp_fastdds_idlPINVOKE function. The serialize, deserialize and key calls then
 * check for a pending native exception and rethrow it. Native lifetime follows swigCMemOwn:
 * Dispose deletes the object only while the flag is set, and swigRelease clears it to transfer
 * ownership.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class WedgeV2_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// The original, non-upcast native pointer; HandleRef keeps this wrapper alive for the duration
  /// of each native call.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Two pointers are kept: the base class gets the one converted by the upcast call, and swigCPtr
  /// keeps the raw one.
  /// </summary>
  internal WedgeV2_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WedgeV2_tPubSubType obj) {
    // Null yields a zero handle, which native code receives as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WedgeV2_tPubSubType obj) {
    if (obj != null) {
      // A wrapper that does not own its native object cannot give it away and throws instead.
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership first means the following Dispose drops the handle without deleting,
      // leaving the object alive behind the returned pointer.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // Under the lock, the zero-handle check turns any later Dispose into a no-op for the native
    // object, so it is deleted once at most.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // The delete happens only for owning wrappers; non-owning ones merely forget the
          // pointer.
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Base disposal runs whether or not the handle was still set.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native object owned by this wrapper.
  /// </summary>
  public WedgeV2_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // data_representation is cast to int for the native call. A null payload becomes a null
    // pointer through getCPtr.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // An error recorded during the native call is rethrown here rather than being reported only as
    // false.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // Returns the native result directly, with no pending-exception check; is_bounded, is_plain
    // and construct_sample behave the same way.
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Of the four key overloads, two read a serialized payload and two read a sample pointer. Each
  /// pair has one form with force_md5 and one without, and each form calls a separate native
  /// function.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This wrapper does not remember the pointer it returns; pair it with delete_data.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Builds the sample in memory given by the caller instead of allocating it.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
