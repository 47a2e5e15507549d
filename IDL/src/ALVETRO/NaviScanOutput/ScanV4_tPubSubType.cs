/*
 * Wraps a native type-support object for ScanV4_t samples and forwards serialization, key
 * computation, sample allocation and type queries to native functions through P/Invoke. The public
 * constructor creates a native object that this wrapper owns, while the internal constructor wraps
 * an existing pointer with or without ownership. Dispose deletes the native object only when it is
 * owned, then clears the pointer, so any later call passes a null handle. The serialize,
 * deserialize and compute_key calls check for an exception raised on the native side and rethrow
 * it in C#.
 */
namespace IDL.ALVETRO.NaviScanOutput {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Type support for ScanV4_t. Each override calls the matching native function on the
/// object in swigCPtr.
/// </summary>
public class ScanV4_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// A HandleRef rather than a bare IntPtr, so this wrapper stays reachable by the garbage
  /// collector for the whole of each native call that uses it.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class receives the pointer after it goes through the upcast function, while this
  /// class keeps cPtr unchanged for its own native calls.
  /// </summary>
  internal ScanV4_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ScanV4_tPubSubType obj) {
    // A null wrapper maps to a zero handle, so the native side receives a null pointer instead of
    // the call failing here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller. It throws if this wrapper does not own the memory. Otherwise it
  /// clears the ownership flag before Dispose, so Dispose drops the handle without deleting the
  /// native object, and the returned pointer stays valid.
  /// </summary>
  internal static HandleRef swigRelease(ScanV4_tPubSubType obj) {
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
    // Locking on the instance keeps concurrent Dispose calls apart. Because the flag is cleared
    // before delete runs, a second Dispose finds a zero handle and deletes nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanV4_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ScanV4_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanV4_tPubSubType(), true) {
  }

  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    // The representation id is cast to int for the native signature.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Checked after every bool-returning native call here, so a native error surfaces as a C#
    // exception rather than only a false result.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Each compute_key overload has its own native entry point, taking either a serialized payload
  /// or a sample pointer, with or without force_md5.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override IntPtr create_data() {
    // Returns a pointer to native memory. delete_data releases such a sample through the same
    // native object.
    IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    // Builds a sample in memory the caller supplies. The bool comes straight from the native call,
    // with no pending-exception check.
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanV4_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

}
