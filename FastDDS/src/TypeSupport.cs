/*
 * Wraps a native type-support handle and derives from TopicDataTypeShrPtr, whose part is built on
 * the upcast pointer. Each operation forwards to native code for type registration, serialization,
 * sizing, raw sample allocation and key computation. Several calls check afterwards for an
 * exception the native side left pending and rethrow it. For those calls, a false result and a
 * thrown exception are separate kinds of failure.
 */
namespace FastDDS {

using System;


public class TypeSupport : TopicDataTypeShrPtr {
  private System.Runtime.InteropServices.HandleRef swigCPtr;

  internal TypeSupport(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TypeSupport_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(TypeSupport obj) {
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static System.Runtime.InteropServices.HandleRef swigRelease(TypeSupport obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TypeSupport(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public TypeSupport() : this(fastddsPINVOKE.new_TypeSupport__SWIG_0(), true) {
  }

  public TypeSupport(TypeSupport type) : this(fastddsPINVOKE.new_TypeSupport__SWIG_1(TypeSupport.getCPtr(type)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual int register_type(DomainParticipant participant) {
    return fastddsPINVOKE.TypeSupport_register_type__SWIG_0(swigCPtr, DomainParticipant.getCPtr(participant));
  }

  public virtual int register_type(DomainParticipant participant, string type_name) {
    // Unlike the participant-only overload, this one checks for and rethrows a pending native
    // exception before returning the integer code.
    int ret = fastddsPINVOKE.TypeSupport_register_type__SWIG_1(swigCPtr, DomainParticipant.getCPtr(participant), type_name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual string get_type_name() {
    return fastddsPINVOKE.TypeSupport_get_type_name(swigCPtr);
  }

  public virtual bool serialize(IntPtr data, SerializedPayload_t payload, DataRepresentationId_t data_representation) {
    // The data representation is cast to short for the native call. data is a raw sample pointer,
    // such as one from create_data, and the bool reports whether serialization succeeded.
    bool ret = fastddsPINVOKE.TypeSupport_serialize(swigCPtr, data, SerializedPayload_t.getCPtr(payload), (short)data_representation);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool deserialize(SerializedPayload_t payload, IntPtr data) {
    bool ret = fastddsPINVOKE.TypeSupport_deserialize(swigCPtr, SerializedPayload_t.getCPtr(payload), data);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual uint calculate_serialized_size(IntPtr data, DataRepresentationId_t data_representation) {
    return fastddsPINVOKE.TypeSupport_calculate_serialized_size(swigCPtr, data, (short)data_representation);
  }

  /// <summary>
  /// The returned IntPtr is not wrapped, so nothing on the managed side frees it; delete_data is
  /// the matching release call.
  /// </summary>
  public virtual IntPtr create_data() {
    return fastddsPINVOKE.TypeSupport_create_data(swigCPtr);
  }

  public virtual void delete_data(IntPtr data) {
    fastddsPINVOKE.TypeSupport_delete_data(swigCPtr, data);
  }

  /// <summary>
  /// compute_key has four overloads: from a raw sample or from a serialized payload, each with or
  /// without force_md5. All pass i_handle's pointer to native code and rethrow a pending native
  /// exception.
  /// </summary>
  public virtual bool compute_key(IntPtr data, InstanceHandle_t i_handle, bool force_md5) {
    bool ret = fastddsPINVOKE.TypeSupport_compute_key__SWIG_0(swigCPtr, data, InstanceHandle_t.getCPtr(i_handle), force_md5);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(IntPtr data, InstanceHandle_t i_handle) {
    bool ret = fastddsPINVOKE.TypeSupport_compute_key__SWIG_1(swigCPtr, data, InstanceHandle_t.getCPtr(i_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(SerializedPayload_t payload, InstanceHandle_t i_handle, bool force_md5) {
    bool ret = fastddsPINVOKE.TypeSupport_compute_key__SWIG_2(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(i_handle), force_md5);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool compute_key(SerializedPayload_t payload, InstanceHandle_t i_handle) {
    bool ret = fastddsPINVOKE.TypeSupport_compute_key__SWIG_3(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(i_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Declared new rather than as an override, so calls made through a base-typed reference do not
  /// reach this method.
  /// </summary>
  public new bool empty() {
    return fastddsPINVOKE.TypeSupport_empty(swigCPtr);
  }

  public virtual bool is_bounded() {
    return fastddsPINVOKE.TypeSupport_is_bounded(swigCPtr);
  }

  public virtual bool is_plain(DataRepresentationId_t data_representation) {
    return fastddsPINVOKE.TypeSupport_is_plain(swigCPtr, (short)data_representation);
  }

  /// <summary>
  /// The argument goes through TopicDataType.swigRelease rather than getCPtr. That release step, in
  /// its shown counterparts, throws ApplicationException for a non-owning wrapper and otherwise
  /// clears the ownership flag and disposes the wrapper.
  /// </summary>
  public TypeSupport(TopicDataType ptr) : this(fastddsPINVOKE.new_TypeSupport__SWIG_2(TopicDataType.swigRelease(ptr)), true) {
  }

  /// <summary>
  /// set hands over the pointer through the same release step as the constructor above; like empty,
  /// it is declared new rather than overriding.
  /// </summary>
  public new void set(TopicDataType ptr) {
    fastddsPINVOKE.TypeSupport_set(swigCPtr, TopicDataType.swigRelease(ptr));
  }

}

}
