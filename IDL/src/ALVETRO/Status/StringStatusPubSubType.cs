/*
 * Wraps a native topic data type object for string status samples so the publish-subscribe layer
 * can serialize, deserialize, size, key and allocate samples through native code. Each wrapper
 * keeps a handle to the native object, and the base class gets an upcast pointer to the same
 * object. The ownership flag set at construction decides whether disposal deletes that object.
 * Every operation forwards this handle and raw sample pointers to native entry points, and most of
 * them then rethrow any exception the native side recorded during the call.
 */
namespace IDL.ALVETRO.Status {

using System;
using System.Runtime.InteropServices;

public class StringStatusPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Handle to the native object as this exact type, zeroed on disposal. HandleRef ties the pointer
  /// to this wrapper so the wrapper cannot be collected while a native call is still using it.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer converted to its own native type, while this class keeps
  /// the original pointer. cMemoryOwn decides whether Dispose later deletes the native object.
  /// </summary>
  internal StringStatusPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(StringStatusPubSubType obj) {
    // A null wrapper maps to a zero handle, so native code receives a null pointer instead of the
    // call failing on a null reference.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership of the native object to the caller. The flag is cleared before Dispose, so
  /// Dispose only zeroes this wrapper's handle without deleting, and the saved handle still points
  /// at live memory. Throws if this wrapper never owned the object; null gives a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(StringStatusPubSubType obj) {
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
    // The lock stops two threads from deleting the same native object. The flag is cleared before
    // the delete and the handle zeroed after it, so a second call finds a zero handle and only
    // reaches base.Dispose.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_StringStatusPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native object that this wrapper owns and deletes on disposal.
  /// </summary>
  public StringStatusPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_StringStatusPubSubType(), true) {
  }

  /// <summary>
  /// If native code records an exception while serializing, it is rethrown here once the call
  /// returns; otherwise the native success flag is returned. The representation enum is passed as
  /// its integer value.
  /// </summary>
  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  /// <summary>
  /// The native size is returned directly, and unlike serialize no recorded exception is checked
  /// after this call.
  /// </summary>
  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads take either a serialized payload or a raw sample pointer, each
  /// with or without force_md5. Each passes ihandle to the native side through its handle.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return returnValue;
  }

  /// <summary>
  /// Returns raw native memory that the garbage collector does not track; delete_data passes such a
  /// pointer back to the native side for release.
  /// </summary>
  public override System.IntPtr create_data() {
    System.IntPtr returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_create_data(swigCPtr);
    return returnValue;
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_is_bounded(swigCPtr);
    return returnValue;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_is_plain(swigCPtr, (int)data_representation);
    return returnValue;
  }

  /// <summary>
  /// Hands caller-supplied memory to the native side and returns the native result for constructing
  /// a sample there.
  /// </summary>
  public override bool construct_sample(System.IntPtr memory) {
    bool returnValue = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatusPubSubType_construct_sample(swigCPtr, memory);
    return returnValue;
  }

}

}
