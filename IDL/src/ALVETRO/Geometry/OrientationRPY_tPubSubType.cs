/*
 * Wraps a native FastDDS topic data type for OrientationRPY_t so managed code can register and use
 * it with FastDDS. Each override forwards to a matching csharp_fastdds_idlPINVOKE entry point,
 * passing this object's stored native handle. The wrapper keeps the handle to its own native
 * instance, while the base class gets an upcast pointer, and the swigCMemOwn flag decides whether
 * Dispose deletes that instance. Samples travel as raw IntPtr values, so create_data,
 * construct_sample and delete_data manage the buffers that serialize, deserialize and compute_key
 * read or fill.
 */
namespace IDL.ALVETRO.Geometry {

using System;
using System.Runtime.InteropServices;

public class OrientationRPY_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Handle to this wrapper's own native object. Dispose resets it to a zero handle, and any later
  /// forwarded call then passes a null pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Returns a zero handle for a null wrapper, so callers can pass null through to native code
  /// without checking first.
  /// </summary>
  internal static new HandleRef getCPtr(OrientationRPY_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. It throws if this wrapper does not own the memory, and
  /// it clears the flag first so the following Dispose only zeroes the handle instead of deleting
  /// the object. It then returns the handle captured before disposal. A null wrapper yields a zero
  /// handle.
  /// </summary>
  internal static new HandleRef swigRelease(OrientationRPY_tPubSubType obj) {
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
  /// Locking the instance keeps two concurrent disposals from both deleting the object. The flag is
  /// cleared before the native delete so a repeated call skips it, and a non-owning wrapper only
  /// forgets its handle. The base class then disposes its own upcast handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_OrientationRPY_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The base type receives the pointer converted to the native base type, while this class keeps
  /// the original pointer for its own calls. cMemoryOwn decides which side deletes the native
  /// object.
  /// </summary>
  internal OrientationRPY_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Creates a new native instance and takes ownership of it, so disposing this wrapper deletes
  /// that instance.
  /// </summary>
  public OrientationRPY_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_OrientationRPY_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native exception recorded during the call is rethrown here as a managed exception, so a
    // failure shows up as an exception and not only as a false return.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the sample at data from the payload and rethrows any pending native exception in the
  /// same way as serialize.
  /// </summary>
  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// The four compute_key overloads differ in two ways: the key source is either a serialized
  /// payload or a sample pointer, and force_md5 is either passed or left out. Each overload calls
  /// its own native entry point.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned pointer is not tracked by managed code, so pair it with delete_data on a type
  /// object of the same kind.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The representation enum reaches native code as its int value.
  /// </summary>
  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
