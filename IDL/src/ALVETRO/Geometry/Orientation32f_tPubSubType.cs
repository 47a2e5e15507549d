/*
 * Wraps a native FastDDS topic data type for Orientation32f_t samples, exposing the TopicDataType
 * overrides that the middleware calls to serialize, deserialize, size, key and allocate samples.
 * Every override forwards this wrapper's native pointer; managed payload and instance-handle
 * objects are reduced to native handles, and the representation enum is cast to int. After calls
 * that can raise an error, the pending exception slot is checked and rethrown. Native memory
 * belongs to the wrapper while swigCMemOwn is true, until Dispose deletes it or swigRelease
 * transfers it.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class Orientation32f_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the derived native object; the base constructor is given a separately upcast
  /// pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object (true) or only drops the
  /// reference (false).
  /// </summary>
  internal Orientation32f_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Orientation32f_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out: this is refused with an ApplicationException unless the wrapper owns
  /// the memory. Clearing the flag before Dispose makes Dispose zero the handle without deleting,
  /// and the saved pointer is returned.
  /// </summary>
  internal static HandleRef swigRelease(Orientation32f_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // Locking and checking for a zero handle let repeated or concurrent Dispose calls delete the
    // native object no more than once.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Orientation32f_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Called whether or not a handle remained, so the base wrapper always gets to dispose of its
      // upcast pointer.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native instance, which this wrapper owns.
  /// </summary>
  public Orientation32f_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Orientation32f_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A failure recorded on the native side is rethrown here as a managed exception, so callers
    // see either that exception or the boolean result.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native size is returned directly, with no check for a pending exception.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The overloads differ in their source: these two take an already serialized payload, the next
  /// two take a raw data pointer; force_md5 is passed through unchanged.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native sample pointer is returned unwrapped, so releasing it is left to delete_data.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_register_type_object_representation(swigCPtr);
  }

  /// <summary>
  /// is_bounded and is_plain only forward the question to the native type and return its answer.
  /// </summary>
  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Initialises a sample in memory that the caller provides, instead of allocating it.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Orientation32f_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
