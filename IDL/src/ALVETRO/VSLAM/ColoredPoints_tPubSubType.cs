/*
 * Wraps a native Fast DDS type-support object for ColoredPoints_t samples, which the middleware
 * calls to serialize, deserialize, compute instance keys and allocate samples. Each override
 * forwards to a native entry point in csharp_fastdds_idlPINVOKE, passing swigCPtr as the target.
 * Calls that can fail natively then check SWIGPendingException and rethrow what the native side
 * recorded. Lifetime rests on swigCPtr and the inherited swigCMemOwn flag: Dispose deletes the
 * native object only when this wrapper owns it, and swigRelease hands that ownership to native
 * code instead.
 */
namespace IDL.ALVETRO.VSLAM {
using System;
using System.Runtime.InteropServices;

public class ColoredPoints_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the derived native object, while the base class holds the upcast pointer; HandleRef
  /// keeps this wrapper reachable during native calls.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// cMemoryOwn decides whether Dispose later deletes the native object; the base constructor
  /// receives the pointer converted to the TopicDataType base first.
  /// </summary>
  internal ColoredPoints_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native code receives a null pointer rather than a
  /// managed exception.
  /// </summary>
  internal static HandleRef getCPtr(ColoredPoints_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws if this wrapper does not own the memory. The flag is cleared before Dispose, so Dispose
  /// only zeroes the handle and does not delete the native object. The caller receives a handle to
  /// a still-live object, and the wrapper is left empty.
  /// </summary>
  internal static HandleRef swigRelease(ColoredPoints_tPubSubType obj) {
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

  /// <summary>
  /// The lock serializes concurrent disposal. Zeroing the handle makes a second call skip the
  /// delete, and base.Dispose runs either way.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_ColoredPoints_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native object that this wrapper owns, so disposing it deletes that object.
  /// </summary>
  public ColoredPoints_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_tPubSubType(), true) {
  }

  /// <summary>
  /// data is a raw pointer to a native sample, not a managed object. The representation enum is
  /// passed as its int value.
  /// </summary>
  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // A native failure is recorded rather than thrown across the boundary, so it surfaces here and
    // replaces the returned flag.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No pending-exception check follows here, so the native size is returned as is.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Four compute_key overloads: two read the key from a serialized payload and two from a sample
  /// pointer, each with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a raw native pointer that the garbage collector does not track; delete_data hands such
  /// a pointer back to the native side.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_register_type_object_representation(swigCPtr);
  }

  /// <summary>
  /// is_bounded, is_plain and construct_sample return the native result without a pending-exception
  /// check.
  /// </summary>
  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// memory is caller-supplied native storage in which the native side builds the sample.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }
}
}
