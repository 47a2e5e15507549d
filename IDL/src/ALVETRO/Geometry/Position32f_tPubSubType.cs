/*
 * Lets Fast DDS handle Position32f_t samples through the managed TopicDataType overrides, backed
 * by a native type-support object. Each override sends swigCPtr and its arguments to the matching
 * csharp_fastdds_idlPINVOKE function and returns the native result. Ownership of the native object
 * sits in the swigCMemOwn flag, which it shares with the base class. Dispose deletes the object
 * only while that flag is set, and swigRelease clears the flag to hand ownership to a caller.
 * After calls that can fail natively, a pending exception is checked for and thrown in managed
 * code.
 */
namespace IDL.ALVETRO.Geometry {
using System;
using System.Runtime.InteropServices;

public class Position32f_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native pointer for this type-support object. It becomes a zero handle after Dispose, and any
  /// method called after that passes a null pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast converts the pointer for the base TopicDataType wrapper, while this class keeps the
  /// original pointer for its own native calls. Both wrappers refer to one native object.
  /// </summary>
  internal Position32f_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Position32f_tPubSubType obj) {
    // Null gives a zero handle rather than an exception, so passing a missing wrapper reaches
    // native code as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws if this wrapper does not own the object, so ownership cannot be handed over twice.
  /// Clearing the flag before Dispose keeps the native object alive while the wrapper is zeroed,
  /// and the handle saved beforehand is returned to the new owner.
  /// </summary>
  internal static HandleRef swigRelease(Position32f_tPubSubType obj) {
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
  /// Repeat calls are harmless because the handle is zero after the first call. The delete runs
  /// only when this wrapper owns the object, and the flag is cleared first so it cannot run again.
  /// base.Dispose follows whether or not anything was deleted.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Position32f_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Builds a new native object and passes true so that this wrapper deletes it on Dispose.
  /// </summary>
  public Position32f_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_tPubSubType(), true) {
  }

  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The enum value crosses as an int. payload is unwrapped to its native handle, and a null
    // payload becomes a zero handle.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // The native layer records an exception instead of throwing it across the call, and this line
    // turns it into a managed throw.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // The byte count comes straight back from native code as an unsigned value.
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The payload-based overloads read the key from serialized bytes, and the pointer-based ones
  /// read it from a native sample. The overloads with force_md5 pass that flag through, and each
  /// overload maps to a separate native entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override System.IntPtr create_data() {
    // The returned IntPtr is unmanaged memory. Only delete_data on this type releases it, and the
    // wrapper keeps no record of it.
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    // The representation is cast to int in the same way as in serialize and
    // calculate_serialized_size.
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  public override bool construct_sample(System.IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
