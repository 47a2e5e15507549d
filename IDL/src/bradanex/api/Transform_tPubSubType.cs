/*
 * Wraps a native Fast DDS topic data type for Transform_t samples. It keeps a handle to the native
 * object and routes every type-support call through csharp_fastdds_idlPINVOKE. An ownership flag
 * records whether this wrapper created the native object, and Dispose deletes the object only in
 * that case. The serialize, deserialize and key calls look for an exception recorded by native
 * code and rethrow it. Raw samples come from create_data and go back through delete_data.
 */
namespace IDL.bradanex.api {
#pragma warning disable CS1591

  public class Transform_tPubSubType : FastDDS.TopicDataType {
    /// <summary>
    /// Native handle used by this class's own calls; HandleRef stops the wrapper from being
    /// collected during a native call.
    /// </summary>
    private System.Runtime.InteropServices.HandleRef swigCPtr;
    /// <summary>
    /// The pointer is upcast for the base class and also kept unchanged here; with cMemoryOwn true,
    /// this wrapper is responsible for deleting the native object.
    /// </summary>
    internal Transform_tPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
    }

    internal static System.Runtime.InteropServices.HandleRef getCPtr(Transform_tPubSubType obj) {
      // A null argument becomes a zero handle, so the native side gets a null pointer.
      return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Transfers ownership out: it throws if the object is not owned, clears the flag so Dispose
    /// leaves the native object alive, and then returns its handle. A null argument gives a zero
    /// handle.
    /// </summary>
    internal static System.Runtime.InteropServices.HandleRef swigRelease(Transform_tPubSubType obj) {
      if (obj != null) {
        if (!obj.swigCMemOwn)
          throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
        System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
        obj.swigCMemOwn = false;
        obj.Dispose();
        return ptr;
      } else {
        return new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }

    protected override void Dispose(bool disposing) {
      // Locking on the instance keeps two Dispose calls from both deleting the native object.
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          // Clearing the flag before the delete means the object is freed once, and only when it
          // is owned.
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_bradanex_api_Transform_tPubSubType(swigCPtr);
          }
          // A zeroed handle turns later Dispose calls into base-only cleanup.
          swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Allocates a new native instance that this wrapper owns.
    /// </summary>
    public Transform_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_Transform_tPubSubType(), true) {
    }

    /// <summary>
    /// Serialises the sample at data into payload; the representation is passed as an int, and any
    /// exception set by native code is thrown after the call.
    /// </summary>
    public override bool serialize(global::System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Fills the native sample at data by decoding the payload.
    /// </summary>
    public override bool deserialize(FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Returns the native byte-size estimate for the sample at data in the given representation.
    /// </summary>
    public override uint calculate_serialized_size(global::System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    }

    /// <summary>
    /// Four overloads, each with a separate native entry point, compute the instance key into
    /// ihandle. The source is either a payload or a raw sample, and force_md5 is either given or
    /// left out.
    /// </summary>
    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Allocates a native sample and returns its raw pointer; delete_data frees it.
    /// </summary>
    public override global::System.IntPtr create_data() {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_create_data(swigCPtr);
    }

    public override void delete_data(global::System.IntPtr data) {
      csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_delete_data(swigCPtr, data);
    }

    public override void register_type_object_representation() {
      csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_register_type_object_representation(swigCPtr);
    }

    public override bool is_bounded() {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_is_bounded(swigCPtr);
    }

    public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    }

    /// <summary>
    /// Constructs a sample in memory that the caller provides.
    /// </summary>
    public override bool construct_sample(global::System.IntPtr memory) {
      return csharp_fastdds_idlPINVOKE.bradanex_api_Transform_tPubSubType_construct_sample(swigCPtr, memory);
    }

}

#pragma warning restore CS1591
}
