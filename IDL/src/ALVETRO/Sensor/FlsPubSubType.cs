/*
 * Wraps a native topic type for Fls so that Fast DDS code in C# can serialize, deserialize, size,
 * key, allocate and construct its samples. Each override passes swigCPtr and its arguments to a
 * matching csharp_fastdds_idlPINVOKE entry point. Most overrides then rethrow any exception the
 * native side left pending. Ownership of the native object is tracked by the inherited swigCMemOwn
 * flag, which Dispose and swigRelease clear before the pointer is zeroed.
 */
namespace IDL.ALVETRO.Sensor {
using System;
using System.Runtime.InteropServices;
public class FlsPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Raw pointer to this class's native object, kept apart from the upcast pointer the base holds;
  /// it is set to zero once the wrapper is disposed or released.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by the SWIGUpcast call, while this class keeps the
  /// unconverted one; HandleRef ties the pointer to this wrapper so the wrapper is not collected
  /// during a native call.
  /// </summary>
  internal FlsPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native calls receive a null pointer instead of the C#
  /// side throwing a NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(FlsPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  /// <summary>
  /// Hands the native object over to the caller: the flag is cleared first, so Dispose zeroes the
  /// pointer without deleting the object, and the saved handle is returned. It throws when the
  /// wrapper does not own its memory, and null gives a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(FlsPubSubType obj) {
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
// The lock makes concurrent Dispose calls run one at a time; a second call sees a zero handle and
// skips the delete, so the native object is deleted at most once.
lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // Wrappers built with cMemoryOwn false only clear their pointer and never delete the
        // native object.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_FlsPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // This runs even when the pointer was already zero, so the base's Dispose is always reached.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native object and takes ownership of it.
  /// </summary>
  public FlsPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_FlsPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation enum is cast to int for the native call. An error raised by native code
    // is stored as pending and rethrown here, so it surfaces as a C# exception and ret is not
    // returned.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    // No pending-exception check follows this call; the native size is returned as it comes.
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    // The four compute_key overloads differ in their source (a serialized payload or a sample
    // pointer) and in whether force_md5 is passed; each calls its own native entry point.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // Returns an unmanaged sample pointer that this wrapper does not track; pass it back to
    // delete_data to release it.
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    // Builds a sample in memory supplied by the caller; the result comes straight from native code
    // with no exception check.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_FlsPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}
}
