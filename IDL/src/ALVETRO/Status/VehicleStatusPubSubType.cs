/*
 * Bridges the native VehicleStatus topic type to Fast DDS's TopicDataType in C#, so that the
 * middleware can turn samples into payloads and back, compute instance keys and manage sample
 * memory. Every override forwards swigCPtr to a csharp_fastdds_idlPINVOKE function named after it.
 * Calls that can fail on the native side are followed by a check that rethrows the pending
 * exception. Lifetime follows the inherited swigCMemOwn flag: Dispose deletes the native object
 * only while the flag is set, and swigRelease clears the flag to hand the pointer off.
 */
namespace IDL.ALVETRO.Status {
using System;
using System.Runtime.InteropServices;
public class VehicleStatusPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the native VehicleStatusPubSubType object; it becomes zero after Dispose or
  /// swigRelease.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base is given the pointer after conversion by the SWIGUpcast call, and this wrapper keeps
  /// the original; the HandleRef keeps the wrapper reachable while the pointer is in use by a
  /// native call.
  /// </summary>
  internal VehicleStatusPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null becomes a zero handle, which native code receives as a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(VehicleStatusPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  /// <summary>
  /// Transfers ownership out of the wrapper. Clearing swigCMemOwn before Dispose means Dispose only
  /// zeroes swigCPtr, and the returned handle still points at the live native object. A non-owning
  /// wrapper makes this throw ApplicationException.
  /// </summary>
  internal static HandleRef swigRelease(VehicleStatusPubSubType obj) {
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
// Serialising Dispose on the instance ensures that two callers cannot both pass the zero check and
// delete the same native object twice.
lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // The flag is cleared before the delete, so a later Dispose or swigRelease cannot delete
        // again.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_VehicleStatusPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Called whether or not anything was deleted, so base cleanup runs on every Dispose.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a fresh native object that this wrapper owns and deletes on Dispose.
  /// </summary>
  public VehicleStatusPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_VehicleStatusPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The enum is passed as int. If native code recorded an exception during the call, it is
    // retrieved and thrown instead of returning ret.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // This result is returned without a pending-exception check.
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    // There are four key overloads, two taking a serialized payload and two taking a sample
    // pointer, each pair with and without force_md5; each one routes to a separate native function
    // and rethrows native errors.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // The returned pointer is unmanaged memory that no wrapper tracks; release it with
    // delete_data.
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    // Passes the sample pointer to native code for deletion; nothing on the C# side tracks it
    // afterwards.
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    // Constructs a sample in memory supplied by the caller and returns the native result directly.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_VehicleStatusPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}
}
