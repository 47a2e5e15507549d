/*
 * Wraps a native Fast DDS topic data type for VehicleEvent so that managed code can register it
 * and have samples serialized, deserialized, sized and keyed. Each public method passes the stored
 * native pointer, plus any raw sample pointers, to a matching csharp_fastdds_idlPINVOKE entry
 * point and returns its result. The swigCMemOwn flag tracks who owns the native object. Dispose
 * deletes the object only when this wrapper owns it, and swigRelease hands it over without
 * deleting it.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;

public class VehicleEventPubSubType : global::FastDDS.TopicDataType {
  /// <summary>
  /// Holds the pointer to the native object as this derived type. The base is given the upcast
  /// pointer instead, so both refer to the same native instance.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// When cMemoryOwn is true, Dispose deletes the native object. When it is false, the object's
  /// lifetime stays with whoever created it.
  /// </summary>
  internal VehicleEventPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native calls receive a null pointer rather than the
  /// managed side throwing.
  /// </summary>
  internal static HandleRef getCPtr(VehicleEventPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to native code. It throws if this wrapper does not own the object, clears
  /// the flag so the Dispose call below skips deletion, and returns the pointer. A null argument
  /// yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(VehicleEventPubSubType obj) {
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
  /// The lock stops a finalizer and an explicit Dispose from running this block at the same time.
  /// The zero check turns later calls into no-ops, and clearing the flag before the delete stops a
  /// second pass from freeing the object again.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleEventPubSubType(swigCPtr);
        }
        // The handle is zeroed whether or not the object was owned, so any later Dispose finds
        // zero and skips this block.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // swigCMemOwn is inherited, so base.Dispose sees the value already cleared above.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a fresh native instance that this wrapper owns.
  /// </summary>
  public VehicleEventPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleEventPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, global::FastDDS.SerializedPayload_t payload, global::FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum crosses the interop boundary as its int value.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_serialize(swigCPtr, data, global::FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Errors raised by the native call are held as a pending exception and rethrown here, so ret
    // is returned only when none occurred.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the native sample that data points to from the payload, with the same pending-exception
  /// check as serialize.
  /// </summary>
  public override bool deserialize(global::FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_deserialize(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, global::FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads differ in their source (a serialized payload or a sample
  /// pointer) and in whether force_md5 is passed. Each calls its own native entry point and fills
  /// ihandle.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_0(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_1(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_2(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_3(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a pointer to a new native sample, which should be released with delete_data on the
  /// same type.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(global::FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Builds a sample in memory supplied by the caller instead of allocating it.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleEventPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
