/*
 * Wraps a native Fast DDS topic data type in a managed TopicDataType subclass. Each override
 * forwards to a native entry point through the handle in swigCPtr: serialize, deserialize, size
 * calculation, the key computations, sample creation, deletion and construction, type
 * registration, and the bounded and plain queries. Ownership is tracked by swigCMemOwn: Dispose
 * deletes the native object only when it is owned, then zeroes the handle and chains to the base,
 * while swigRelease drops ownership before disposing so the native object outlives the wrapper.
 * Serialize, deserialize and every compute_key overload check for a pending native exception after
 * the call and rethrow it.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.NaviScanOutput {
public class CommonInstrumentData_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Holds the pointer for this exact native type, while the base class receives the upcast
  /// pointer. It is zeroed on dispose, so any later forwarded call passes a null handle.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the pointer converted by the upcast entry point, and swigCPtr keeps the
  /// original. cMemoryOwn decides whether Dispose deletes the native object.
  /// </summary>
  internal CommonInstrumentData_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CommonInstrumentData_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so native calls can receive it without a managed null
    // dereference.
    return (!System.Object.ReferenceEquals(obj, null)) ? obj.swigCPtr : new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Hands the native pointer to the caller and throws ApplicationException if this wrapper does
  /// not own it, because nothing could then be handed over.
  /// </summary>
  internal static HandleRef swigRelease(CommonInstrumentData_tPubSubType obj) {
    if (!System.Object.ReferenceEquals(obj, null)) {
      if (!obj.swigCMemOwn)
        throw new System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Ownership is cleared before Dispose, so Dispose only zeroes the handle and skips the
      // delete, and the returned ptr still refers to a live native object.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock keeps two Dispose calls on the same object from both passing the handle check and
    // deleting twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is reset before the delete, so a repeated Dispose cannot free the native
          // object again.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // The base is disposed on every call, even when the handle was already zero.
      base.Dispose(disposing);
    }
  }

  public CommonInstrumentData_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation id crosses the boundary as its integer value.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // If the native side recorded an error, it is rethrown here and takes precedence over the
    // returned bool.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The force_md5 variant and the one without it map to separate native entry points.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// These overloads derive the key from an in-memory sample pointer rather than a serialized
  /// payload.
  /// </summary>
  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a native pointer to a new sample, which is released through delete_data.
  /// </summary>
  public override System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_bounded(swigCPtr);
  }

  /// <summary>
  /// The answer depends on the representation, which is passed as an integer.
  /// </summary>
  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// The memory argument is a caller-supplied native buffer in which the sample is built.
  /// </summary>
  public override bool construct_sample(System.IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
