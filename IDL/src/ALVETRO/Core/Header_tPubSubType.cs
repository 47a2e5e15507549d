/*
 * Wraps a native pub/sub type object for Header_t so that FastDDS.TopicDataType callers can
 * serialize, deserialize, size, key and allocate Header_t samples through it. Every override
 * passes the stored native handle and its arguments to one matching csharp_fastdds_idlPINVOKE
 * entry point and returns that result. The serialize, deserialize and compute_key overrides also
 * rethrow any exception the native layer left pending. The public constructor creates and owns a
 * new native object, Dispose frees it at most once, and swigRelease hands ownership to a caller.
 * Samples passed as IntPtr are native memory, not managed objects.
 */
namespace IDL.ALVETRO.Core {

using System;
using System.Runtime.InteropServices;

public class Header_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Handle to the native object as this derived type. HandleRef keeps this wrapper from being
  /// collected while a native call that uses it is running. Dispose sets it to a zero handle.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets the pointer converted by the upcast call, while this class keeps the
  /// unconverted pointer for its own calls. cMemoryOwn decides whether Dispose deletes the native
  /// object.
  /// </summary>
  internal Header_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Header_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so the native side receives a null pointer and obj is
    // never dereferenced.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Header_tPubSubType obj) {
    if (obj != null) {
      // Only an owning wrapper can give up its native object. The flag is cleared before Dispose,
      // so Dispose zeroes the handle without deleting the object, and the saved handle goes back
      // to the new owner.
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
    // The lock keeps two Dispose calls on the same instance from both reaching the delete.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete and the handle is zeroed after it, so any later
          // Dispose finds a zero handle and deletes nothing.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Core_Header_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Header_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Core_Header_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native failure is recorded as a pending exception instead of being thrown across the
    // boundary. It is rethrown here after the call returns, and ret is then discarded.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Core_Header_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
