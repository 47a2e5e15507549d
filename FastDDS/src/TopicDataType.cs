/*
 * Wraps a native type-support object that serializes, deserializes, sizes, creates and keys
 * samples of a topic's data type, with each virtual method forwarding to native code through
 * swigCPtr. Samples cross the boundary as raw IntPtr values, so their memory is handled by native
 * calls such as create_data and delete_data, not by the garbage collector. Ownership and disposal
 * follow the same flag-and-handle pattern as the other wrappers here.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TopicDataType : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// Protected rather than internal, so only subclasses can wrap an existing native pointer.
  /// </summary>
  protected TopicDataType(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TopicDataType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TopicDataType obj) {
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

  ~TopicDataType() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          // Deletes the native type object only when owned; a non-owning wrapper just drops its
          // handle.
          fastddsPINVOKE.delete_TopicDataType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual bool serialize(IntPtr data, SerializedPayload_t payload, DataRepresentationId_t data_representation) {
    // The representation enum is narrowed to short for the native call; the native success flag is
    // returned after any recorded native exception is rethrown.
    bool ret = fastddsPINVOKE.TopicDataType_serialize(swigCPtr, data, SerializedPayload_t.getCPtr(payload), (short)data_representation);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool deserialize(SerializedPayload_t payload, IntPtr data) {
    bool ret = fastddsPINVOKE.TopicDataType_deserialize(swigCPtr, SerializedPayload_t.getCPtr(payload), data);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint calculate_serialized_size(IntPtr data, DataRepresentationId_t data_representation) {
    uint ret = fastddsPINVOKE.TopicDataType_calculate_serialized_size(swigCPtr, data, (short)data_representation);
    return ret;
  }

  /// <summary>
  /// Returns a raw native pointer to a new sample; nothing here frees it, so pair it with
  /// delete_data on the same type object.
  /// </summary>
  public virtual IntPtr create_data() {
    IntPtr ret = fastddsPINVOKE.TopicDataType_create_data(swigCPtr);
    return ret;
  }

  public virtual void delete_data(IntPtr data) {
    fastddsPINVOKE.TopicDataType_delete_data(swigCPtr, data);
  }

  /// <summary>
  /// Each compute_key overload selects its own native entry by two things: whether the key comes
  /// from a serialized payload or a raw sample, and whether force_md5 is supplied. The computed key
  /// is written into ihandle.
  /// </summary>
  public virtual bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle, bool force_md5) {
    bool ret = fastddsPINVOKE.TopicDataType_compute_key__SWIG_0(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle) {
    bool ret = fastddsPINVOKE.TopicDataType_compute_key__SWIG_1(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(IntPtr data, InstanceHandle_t ihandle, bool force_md5) {
    bool ret = fastddsPINVOKE.TopicDataType_compute_key__SWIG_2(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(IntPtr data, InstanceHandle_t ihandle) {
    bool ret = fastddsPINVOKE.TopicDataType_compute_key__SWIG_3(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void set_name(string nam) {
    fastddsPINVOKE.TopicDataType_set_name__SWIG_0(swigCPtr, nam);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void set_name(SWIGTYPE_p_std__string nam) {
    // Passes nam through its swigRelease rather than getCPtr, unlike how other wrapper arguments
    // in this class are passed.
    fastddsPINVOKE.TopicDataType_set_name__SWIG_1(swigCPtr, SWIGTYPE_p_std__string.swigRelease(nam));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public string get_name() {
    string ret = fastddsPINVOKE.TopicDataType_get_name(swigCPtr);
    return ret;
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair type_identifiers() {
    // The returned wrapper does not own the identifiers; they stay with the native type object.
    SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair ret = new SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair(fastddsPINVOKE.TopicDataType_type_identifiers(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Read and written directly on the native object's field with no managed validation.
  /// </summary>
  public uint max_serialized_type_size {
    set {
      fastddsPINVOKE.TopicDataType_max_serialized_type_size_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.TopicDataType_max_serialized_type_size_get(swigCPtr);
      return ret;
    } 
  }

  public bool is_compute_key_provided {
    set {
      fastddsPINVOKE.TopicDataType_is_compute_key_provided_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.TopicDataType_is_compute_key_provided_get(swigCPtr);
      return ret;
    } 
  }

  public virtual bool is_bounded() {
    bool ret = fastddsPINVOKE.TopicDataType_is_bounded(swigCPtr);
    return ret;
  }

  public virtual bool is_plain(DataRepresentationId_t arg0) {
    // arg0 is narrowed to short as in serialize; unlike serialize, no pending native exception is
    // checked.
    bool ret = fastddsPINVOKE.TopicDataType_is_plain(swigCPtr, (short)arg0);
    return ret;
  }

  public virtual bool construct_sample(IntPtr memory) {
    bool ret = fastddsPINVOKE.TopicDataType_construct_sample(swigCPtr, memory);
    return ret;
  }

  public virtual void register_type_object_representation() {
    fastddsPINVOKE.TopicDataType_register_type_object_representation(swigCPtr);
  }

}

}
