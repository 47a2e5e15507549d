/*
 * Wraps a native ETestStringPubSubType object so it can be handed to FastDDS as a TopicDataType.
 * Every override passes its arguments, plus this wrapper's handle, to a matching entry in
 * csharp_fastdds_idlPINVOKE and returns the native result. serialize, deserialize and each
 * compute_key overload check for a pending native exception afterwards and rethrow it in managed
 * code. Ownership set at construction decides whether Dispose deletes the native object, and
 * swigRelease can transfer it away first.
 */
namespace IDL.NorviNex.ETest {
using System;
using System.Runtime.InteropServices;

public class ETestStringPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// This class's own native pointer, distinct from the upcast pointer handed to the base;
  /// HandleRef keeps the wrapper alive for the duration of each native call that uses it.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Wraps a native pointer that already exists; with cMemoryOwn false, Dispose never deletes it.
  /// </summary>
  internal ETestStringPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for null, which native entries then see as a null pointer.
  /// </summary>
  internal static HandleRef getCPtr(ETestStringPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out: with the flag cleared first, Dispose zeroes the handle without
  /// deleting, and the caller receives the original handle; a wrapper that never owned its memory
  /// throws.
  /// </summary>
  internal static HandleRef swigRelease(ETestStringPubSubType obj) {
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
    // Only the first disposal finds a non-zero handle and may delete; later calls, even from other
    // threads, find it zeroed and only run base.Dispose.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_ETest_ETestStringPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Allocates a new native instance owned by this wrapper.
  /// </summary>
  public ETestStringPubSubType() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestStringPubSubType(), true) {
  }

  /// <summary>
  /// The enum is sent as an int; a native exception left pending during the call surfaces here as a
  /// managed throw.
  /// </summary>
  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
  }

  /// <summary>
  /// Each of the four compute_key overloads calls its own native entry; the payload-based pair and
  /// the sample-pointer pair each exist with and without force_md5, which is passed through
  /// unchanged.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The raw pointer returned here is not tracked by any managed object; delete_data is its
  /// counterpart.
  /// </summary>
  public override IntPtr create_data() {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_create_data(swigCPtr);
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_is_bounded(swigCPtr);
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_is_plain(swigCPtr, (int)data_representation);
  }

  /// <summary>
  /// The caller's memory pointer is passed straight through; allocation and release stay with the
  /// caller.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    return csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestStringPubSubType_construct_sample(swigCPtr, memory);
  }

}

}
