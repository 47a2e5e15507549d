/*
 * Wraps a native FastDDS type-support object for PointENZ_t so that C# code can serialize,
 * deserialize, key and allocate samples of that type. Each override passes the stored native
 * pointer swigCPtr to a matching entry point in csharp_fastdds_idlPINVOKE, and unwraps payload and
 * handle arguments with their own getCPtr. The serialize, deserialize and compute_key calls then
 * check SWIGPendingException and rethrow any error raised on the native side; the size, allocation
 * and query calls do not check. The inherited swigCMemOwn flag decides whether Dispose deletes the
 * native object, and swigRelease hands the pointer to a caller by clearing that flag first.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;
using global::FastDDS;

public class PointENZ_tPubSubType : TopicDataType {
  /// <summary>
  /// Holds the address of the derived native object, while the base constructor receives the upcast
  /// address, so each class layer keeps the pointer that matches its own native type.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// With cMemoryOwn true this wrapper deletes the native object on Dispose; with false it only
  /// refers to memory that something else releases.
  /// </summary>
  internal PointENZ_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native calls receive a null pointer instead of
  /// failing with a NullReferenceException here.
  /// </summary>
  internal static HandleRef getCPtr(PointENZ_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Moves ownership to the caller. It throws when the wrapper does not own the memory. The flag is
  /// cleared before Dispose, so Dispose skips the native delete but still zeroes the handle. The
  /// original pointer is returned, and a null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(PointENZ_tPubSubType obj) {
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
  /// The lock keeps concurrent Dispose calls apart. The zero check makes a second Dispose a no-op
  /// on the native side. Clearing the flag before the delete means the object is deleted at most
  /// once. base.Dispose runs on every path.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_PointENZ_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a fresh native type-support object and takes ownership of it.
  /// </summary>
  public PointENZ_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PointENZ_tPubSubType(), true) {
  }

  /// <summary>
  /// data is a raw pointer to a native sample. If a native error is pending, the exception replaces
  /// the returned bool.
  /// </summary>
  public override bool serialize(IntPtr data, SerializedPayload_t payload, DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_serialize(swigCPtr, data, SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_deserialize(swigCPtr, SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This call has no pending-exception check, so a native failure shows up only in the returned
  /// size.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads compute the key either from a serialized payload or from a raw
  /// sample, with or without force_md5. Each overload uses its own native entry point.
  /// </summary>
  public override bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_0(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_1(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_2(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_3(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned sample pointer is not tracked by this wrapper. delete_data is the call that hands
  /// such a pointer back to the native side.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Builds a sample in memory supplied by the caller, not in memory allocated here.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PointENZ_tPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
