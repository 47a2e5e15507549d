/*
 * Wraps a native type-support object for SidescanWaterfall_t samples so FastDDS can serialize,
 * deserialize, size, key, allocate and construct them. Each operation forwards swigCPtr and any
 * raw sample pointers to a matching csharp_fastdds_idlPINVOKE entry point. Several of these calls
 * then rethrow an exception the native side left pending. The swigCMemOwn flag, shared with the
 * base class, decides whether Dispose deletes the native object, and swigRelease hands that duty
 * to another holder.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

public class SidescanWaterfall_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Holds the original native pointer, kept beside the upcast pointer given to the base. HandleRef
  /// keeps this wrapper reachable for the length of each native call, and Dispose resets it to
  /// zero.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base constructor receives the pointer converted to the base native type, while this class
  /// keeps the original. cMemoryOwn says whether disposing this wrapper must delete the native
  /// object.
  /// </summary>
  internal SidescanWaterfall_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SidescanWaterfall_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of
    // failing on the dereference here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanWaterfall_tPubSubType obj) {
    if (obj != null) {
      // Ownership can be handed over only by a wrapper that holds it. A non-owning wrapper throws
      // rather than return a pointer it has no right to release.
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // The flag is cleared before Dispose, so Dispose only zeroes the handle and skips the
      // delete. The returned pointer still refers to the live native object for its new owner.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock serialises disposal. Because the handle is zeroed on the first pass, a second call
    // skips the delete, and the native object is freed at most once.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // The delete runs only when this wrapper owns the object; wrappers built with cMemoryOwn
          // false just drop the handle.
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // This call sits outside the handle check, so base cleanup still runs on repeated Dispose
      // calls.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a fresh native object that this wrapper owns and deletes on Dispose.
  /// </summary>
  public SidescanWaterfall_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is passed as its int value. getCPtr turns a null payload into a null
    // pointer for the native call.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A failure raised inside the native call is stored as pending and rethrown here, so the
    // caller gets an exception instead of only a false result.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No pending-exception check follows this call, nor is_bounded, is_plain or construct_sample, so
  /// problems there show only through the returned value.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// There are four overloads. They key either from a serialized payload or from a raw sample
  /// pointer, each with or without force_md5, and each maps to its own native entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned sample pointer is not tracked by this wrapper and should be released through
  /// delete_data.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Works on memory supplied by the caller, whereas create_data allocates the sample itself.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
