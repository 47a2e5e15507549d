/*
 * Lets Fast DDS handle PoseRPY samples by putting a native type-support object behind the managed
 * TopicDataType overrides. Construction either creates that native object or adopts one. Every
 * override passes swigCPtr and its arguments to a matching csharp_fastdds_idlPINVOKE entry point,
 * so all serialization, key and sample-memory work runs natively. The swigCMemOwn flag, shared
 * with the base class, decides whether Dispose deletes the native object, and swigRelease hands
 * that ownership to a caller.
 */
namespace IDL.ALVETRO.Geometry {
using System;
using System.Runtime.InteropServices;

public class PoseRPYPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Handle to the native object. HandleRef keeps this wrapper reachable for the length of each
  /// native call that receives it, and Dispose resets it to a zero handle.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the pointer after the upcast entry point converts it, so the base wraps the same
  /// native object as its base type. swigCPtr keeps the unconverted pointer that the overrides
  /// below use, and cMemoryOwn true makes this wrapper responsible for deleting the object.
  /// </summary>
  internal PoseRPYPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PoseRPYPubSubType obj) {
    // A null wrapper maps to a zero handle, so a native call receives a null pointer instead of
    // this line throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller. The flag is cleared before Dispose, so Dispose only zeroes the
  /// handle and leaves the native object alive, and the saved handle still points to it. If Dispose
  /// ran first, it would delete the object being handed over.
  /// </summary>
  internal static HandleRef swigRelease(PoseRPYPubSubType obj) {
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
  /// The zero-handle check makes a second Dispose do nothing. The flag is cleared before the delete
  /// so the delete runs at most once, and the handle is then zeroed so later calls pass a null
  /// pointer. The base is disposed on every path.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_PoseRPYPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native object and owns it (true).
  /// </summary>
  public PoseRPYPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PoseRPYPubSubType(), true) {
  }

  public override bool serialize(System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The data representation is passed to the native entry point as an int, and data is a raw
    // pointer to a native sample.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // An exception recorded during the native call is thrown here in managed code, and ret is
    // discarded.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// There are four compute_key overloads. Two start from a serialized payload and two from a raw
  /// sample pointer, and in each pair one overload also takes force_md5. Each overload calls its
  /// own native entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a raw native pointer that the garbage collector does not track. Nothing in this
  /// wrapper frees it except passing it to delete_data.
  /// </summary>
  public override System.IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Passes memory supplied by the caller to the native side; create_data does not take part in
  /// this call.
  /// </summary>
  public override bool construct_sample(System.IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPYPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
