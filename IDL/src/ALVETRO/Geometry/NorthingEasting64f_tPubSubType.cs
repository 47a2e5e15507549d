/*
 * Wraps a native FastDDS topic data type for NorthingEasting64f_t samples, so the middleware can
 * serialize, deserialize, size, key, allocate and construct them through P/Invoke calls. Each
 * override passes this object's native pointer and turns managed payload and instance-handle
 * wrappers into native handles with getCPtr. Calls that can raise an error check the pending
 * exception slot afterwards and rethrow in managed code. The native object belongs to the wrapper
 * while swigCMemOwn is true: Dispose deletes it at most once, and swigRelease hands it to a caller
 * instead.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class NorthingEasting64f_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native pointer to this derived type. The base class gets its own upcast pointer, so the two
  /// handles are kept apart; HandleRef keeps this wrapper alive for the length of each native call.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// With cMemoryOwn true, Dispose deletes the native object; with false, the pointer is only
  /// borrowed and is left alone.
  /// </summary>
  internal NorthingEasting64f_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(NorthingEasting64f_tPubSubType obj) {
    // A null wrapper becomes a zero handle, so the native side receives a null pointer instead of
    // the caller getting a NullReferenceException.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native object to the caller: throws if this wrapper does not own it,
  /// clears the flag so Dispose skips the delete, and returns the pointer that Dispose would
  /// otherwise zero.
  /// </summary>
  internal static HandleRef swigRelease(NorthingEasting64f_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      // Captured before Dispose, because Dispose replaces swigCPtr with a zero handle.
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock and the zero-handle check make a second Dispose skip the native delete;
    // base.Dispose still runs each time.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete call, so the native object is never deleted
          // twice through this wrapper.
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_NorthingEasting64f_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Runs even when the handle is already zero, so the base class can release its own upcast
      // pointer.
      base.Dispose(disposing);
    }
  }

  public NorthingEasting64f_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_NorthingEasting64f_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native error is stored as pending rather than thrown across the boundary, so a thrown
    // exception here is kept distinct from a plain false result.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike serialize, this call does not check for a pending native exception; the native result
  /// is returned as it comes.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Four compute_key overloads map to separate native entry points: the key is taken from a
  /// serialized payload or from a data pointer, with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a bare native pointer with no managed wrapper; nothing in this class frees it apart
  /// from delete_data.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Builds a sample in memory that the caller supplies, instead of allocating it as create_data
  /// does.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
