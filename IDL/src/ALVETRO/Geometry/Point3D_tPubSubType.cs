/*
 * Wraps a native FastDDS topic data type for Point3D_t. Each override is a thin forwarder to
 * csharp_fastdds_idlPINVOKE that passes the stored native handle together with raw sample pointers
 * and payload handles. The swigCMemOwn flag, set at construction, decides whether Dispose deletes
 * the native object. Methods that can fail in native code check for a pending exception afterwards
 * and rethrow it on the managed side.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class Point3D_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Native handle used by every forwarded call. It becomes a zero handle after Dispose.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// A null wrapper maps to a zero handle, letting null be passed straight to native code.
  /// </summary>
  internal static new HandleRef getCPtr(Point3D_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out of this wrapper. It throws if the wrapper does not own the memory,
  /// clears the flag so Dispose will not delete, and returns the handle read before disposal. Null
  /// input gives a zero handle.
  /// </summary>
  internal static new HandleRef swigRelease(Point3D_tPubSubType obj) {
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
  /// Deletes the native object only when owned, clearing the flag first so a second Dispose does
  /// nothing harmful. The lock keeps concurrent calls from racing on the handle, and the base class
  /// disposes its upcast handle last.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Point3D_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The base class keeps the upcast pointer while this class keeps the original one. cMemoryOwn
  /// says whether this wrapper must delete the object.
  /// </summary>
  internal Point3D_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A new native instance owned by this wrapper, so disposing the wrapper deletes it.
  /// </summary>
  public Point3D_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Point3D_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Rethrows an exception raised on the native side, so callers see the failure instead of only
    // a false result.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Key from a serialized payload with force_md5 passed through. The other three overloads cover a
  /// payload without the flag and a sample pointer with or without it, and each has its own native
  /// entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns an untracked native sample pointer. Release it with delete_data from a type object of
  /// this kind.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The data representation is cast to int before the native call.
  /// </summary>
  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
