/*
 * Wraps a native ESixDPosePubSubType object so managed code can pass it to FastDDS as a
 * TopicDataType. Each override forwards its arguments, together with this wrapper's native handle,
 * to one entry in csharp_fastdds_idlPINVOKE and returns the native answer. After serialize,
 * deserialize and every compute_key overload, a pending native exception is rethrown in managed
 * code. A wrapper built by the public constructor owns its native object and deletes it in
 * Dispose, unless swigRelease has handed that ownership away first.
 */
namespace IDL.NorviNex.EPose {
using System;
using System.Runtime.InteropServices;

public class ESixDPosePubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Handle to this class's own native pointer; the base class gets a separately upcast pointer,
  /// and HandleRef keeps this wrapper from being collected while a native call using it runs.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Wraps an existing native pointer; cMemoryOwn decides whether Dispose deletes it, so pass false
  /// for an object owned elsewhere.
  /// </summary>
  internal ESixDPosePubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so native entries receive a null pointer instead of managed code
  /// throwing.
  /// </summary>
  internal static HandleRef getCPtr(ESixDPosePubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller: the flag is cleared before Dispose, so Dispose only zeroes the
  /// handle, and the saved handle is returned; a non-owning wrapper throws instead.
  /// </summary>
  internal static HandleRef swigRelease(ESixDPosePubSubType obj) {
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
    // The lock serializes concurrent disposals; once the handle is zero, repeat calls skip the
    // native delete and only reach base.Dispose.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_EPose_ESixDPosePubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a fresh native instance that this wrapper owns and will delete on Dispose.
  /// </summary>
  public ESixDPosePubSubType() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPosePubSubType(), true) {
  }

  /// <summary>
  /// data_representation crosses as its int value; if the native side left an exception pending, it
  /// is thrown here instead of the bool being returned.
  /// </summary>
  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// The four compute_key overloads map to four separate native entries: two start from a
  /// serialized payload, two from a sample pointer, and force_md5 is passed through unchanged where
  /// given.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No managed object keeps this sample pointer; its counterpart is delete_data below.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// Forwards the caller's memory pointer untouched; this wrapper neither allocates nor frees it.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPosePubSubType_construct_sample(swigCPtr, memory);
  }

}

}
