/*
 * Wraps two native sample types, Scan_t (common instrument data plus a vector of scan points) and
 * SidescanDTM_t (common instrument data plus a float vector), and the native pub/sub type that
 * serializes Scan_t, as C# classes calling into csharp_fastdds_idlPINVOKE. Each wrapper holds a
 * HandleRef to a native object and a flag saying whether it must delete that object, and every
 * call passes that handle to a matching native function. After calls that can fail natively, a
 * pending exception is checked and rethrown in C#. Dispose, the finalizer and swigRelease all go
 * through the same locked Dispose(bool), which zeroes the handle so later calls see a null
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL {
namespace ALVETRO {
namespace NaviScanOutput {

public class Scan_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Native pointer kept with this wrapper as its HandleRef owner; it becomes zero once disposed or
  /// released.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper created the native object and must delete it; field getters hand out
  /// wrappers with this false.
  /// </summary>
  protected bool swigCMemOwn;

  internal Scan_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so passing null to a native call sends a null pointer
  /// instead of throwing here.
  /// </summary>
  internal static HandleRef getCPtr(Scan_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object to a new owner: throws if this wrapper does not own it, clears the
  /// flag first so Dispose zeroes the handle without deleting, and returns the saved handle.
  /// Example: an owned wrapper returns its pointer and is left holding zero.
  /// </summary>
  internal static HandleRef swigRelease(Scan_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~Scan_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock and the zero-handle check make a second Dispose, or the finalizer running after
  /// Dispose, a no-op; the native delete only runs while the ownership flag is still set.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Scan_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns the raw native pointer, which is zero after Dispose or swigRelease.
  /// </summary>
  public global::System.IntPtr GetHandle()
  {
    return swigCPtr.Handle;
  }

  /// <summary>
  /// Creates a fresh native Scan_t and takes ownership of it.
  /// </summary>
  public Scan_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Copy constructor: the native side builds from x's handle (zero if x is null) and this wrapper
  /// owns the result; a native error is rethrown before the object is used.
  /// </summary>
  public Scan_t(Scan_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_t__SWIG_1(Scan_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Passes the argument's handle to the native setter; a null argument becomes a zero handle.
  /// </summary>
  public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned wrapper is built with ownership false, so its Dispose never calls the native
  /// delete; it should not outlive this Scan_t's native object.
  /// </summary>
  public CommonInstrumentData_t CommonInstrumentData() {
    return new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
  }

  public void Data(ScanPoint_t_vector _Data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_0(swigCPtr, ScanPoint_t_vector.getCPtr(_Data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same non-owning rule as CommonInstrumentData(): disposing the returned vector frees nothing.
  /// </summary>
  public ScanPoint_t_vector Data() {
    return new ScanPoint_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_2(swigCPtr), false);
  }

}

/// <summary>
/// Native topic type for Scan_t, whose methods take raw sample pointers such as those from
/// create_data rather than Scan_t wrappers.
/// </summary>
public class Scan_tPubSubType : global::FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to the derived native type; the base class receives the upcast pointer separately.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the upcast pointer and the ownership flag, while this class keeps the derived
  /// pointer for its own native calls.
  /// </summary>
  internal Scan_tPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Scan_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Same ownership transfer as Scan_t.swigRelease, but it reads and clears the inherited ownership
  /// flag.
  /// </summary>
  internal static HandleRef swigRelease(Scan_tPubSubType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  /// <summary>
  /// Deletes through the derived native function while still owned, zeroes the derived handle, then
  /// runs base.Dispose with the flag already cleared.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Scan_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public Scan_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Scan_tPubSubType(), true) {
  }

  /// <summary>
  /// Writes the native sample at data into payload; the representation enum is passed as its int
  /// value.
  /// </summary>
  public override bool serialize(global::System.IntPtr data, global::FastDDS.SerializedPayload_t payload, global::FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_serialize(swigCPtr, data, global::FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Reads payload into the native sample at data, which must point to a sample of this type.
  /// </summary>
  public override bool deserialize(global::FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_deserialize(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Asks the native type for the byte size of the sample at data under the given representation,
  /// without checking for a pending exception.
  /// </summary>
  public override uint calculate_serialized_size(global::System.IntPtr data, global::FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Key from a serialized payload, with force_md5 passed through to the native call.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_0(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Key from a serialized payload, without the force_md5 argument.
  /// </summary>
  public override bool compute_key(global::FastDDS.SerializedPayload_t payload, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_1(swigCPtr, global::FastDDS.SerializedPayload_t.getCPtr(payload), global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Key computed straight from a native sample pointer instead of a payload.
  /// </summary>
  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_2(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Sample-pointer overload without force_md5.
  /// </summary>
  public override bool compute_key(global::System.IntPtr data, global::FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_3(swigCPtr, data, global::FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a raw native sample that no C# wrapper owns; delete_data is the matching call for
  /// releasing such a pointer.
  /// </summary>
  public override global::System.IntPtr create_data() {
    global::System.IntPtr ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Releases a sample through the native type; the pointer must not be used afterwards.
  /// </summary>
  public override void delete_data(global::System.IntPtr data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_register_type_object_representation(swigCPtr);
  }

  /// <summary>
  /// Result comes straight from the native type and depends only on the type, not on a sample.
  /// </summary>
  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(global::FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Asks the native type to build a sample in the caller-supplied memory, reporting success as a
  /// bool.
  /// </summary>
  public override bool construct_sample(global::System.IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Scan_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

/// <summary>
/// Same handle and ownership pattern as Scan_t, with a float vector as its data field.
/// </summary>
public class SidescanDTM_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SidescanDTM_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SidescanDTM_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanDTM_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~SidescanDTM_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Locked and idempotent like Scan_t.Dispose: delete only while owned, then zero the handle.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanDTM_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle()
  {
    return swigCPtr.Handle;
  }

  public SidescanDTM_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies x's native object (a zero handle if x is null) into a new owned object, rethrowing any
  /// native error.
  /// </summary>
  public SidescanDTM_t(SidescanDTM_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_1(SidescanDTM_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public CommonInstrumentData_t CommonInstrumentData() {
    return new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
  }

  /// <summary>
  /// Hands the vector's handle to the native setter; a null vector is sent as a zero handle.
  /// </summary>
  public void Data(float_vector _Data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_0(swigCPtr, float_vector.getCPtr(_Data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Non-owning wrapper over the native float vector: disposing it never frees the data, so keep
  /// this SidescanDTM_t alive while using it.
  /// </summary>
  public float_vector Data() {
    return new float_vector(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_2(swigCPtr), false);
  }

}

}
}
}
