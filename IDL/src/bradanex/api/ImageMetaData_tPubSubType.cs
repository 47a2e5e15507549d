/*
 * Wraps a native Fast DDS topic type for ImageMetaData_t so it can be used wherever a
 * FastDDS.TopicDataType is expected. The wrapper holds a handle to the native object, and each
 * operation forwards that handle and its arguments to a matching function in
 * csharp_fastdds_idlPINVOKE. Calls that can raise a native error check SWIGPendingException
 * afterwards and rethrow it. Ownership is kept in the inherited swigCMemOwn flag: the public
 * constructor sets it, Dispose deletes the native object only while it is set, and swigRelease
 * clears it to hand the pointer to another owner.
 */
namespace IDL.bradanex.api {
    public class ImageMetaData_tPubSubType : FastDDS.TopicDataType {
        /// <summary>
        /// Pointer to the derived native object, while the base class holds the upcast pointer, so
        /// both views of the same object are kept. It becomes a zero handle once Dispose has run.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        /// <summary>
        /// The base is built from the pointer converted to the TopicDataType type, and swigCPtr
        /// keeps the original pointer. The HandleRef pairs the pointer with this wrapper, so the
        /// wrapper cannot be collected while a native call that uses it is still running.
        /// </summary>
        internal ImageMetaData_tPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        /// <summary>
        /// Lets other wrappers pass this object to native calls. A null wrapper gives a zero handle
        /// instead of throwing.
        /// </summary>
        internal static System.Runtime.InteropServices.HandleRef getCPtr(ImageMetaData_tPubSubType obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef((object)null, global::System.IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Moves ownership to the caller. The handle is copied first, then the flag is cleared so
        /// the Dispose below zeroes the handle without deleting the native object, and the copy is
        /// returned. Throws if this wrapper does not own its object; null gives a zero handle.
        /// </summary>
        internal static System.Runtime.InteropServices.HandleRef swigRelease(ImageMetaData_tPubSubType obj) {
            if (obj != null) {
                if (!obj.swigCMemOwn)
                    throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
                global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
                obj.swigCMemOwn = false;
                obj.Dispose();
                return ptr;
            } else {
                return new System.Runtime.InteropServices.HandleRef((object)null, global::System.IntPtr.Zero);
            }
        }

        /// <summary>
        /// swigCMemOwn is cleared before the native delete and the handle is zeroed afterwards, so
        /// a second call skips both steps and this wrapper frees the object at most once.
        /// base.Dispose still runs on every call, and the lock keeps two threads from deleting at
        /// the same time.
        /// </summary>
        protected override void Dispose(bool disposing) {
            lock(this) {
                if (swigCPtr.Handle != global::System.IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImageMetaData_tPubSubType(swigCPtr);
                    }
                    swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
                }
                base.Dispose(disposing);
          }
        }

        /// <summary>
        /// Creates a new native instance and passes true, so this wrapper owns it and Dispose frees
        /// it.
        /// </summary>
        public ImageMetaData_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImageMetaData_tPubSubType(), true) {
        }

        /// <summary>
        /// The enum is cast to int for the native call. A native error is stored as pending instead
        /// of being thrown across the boundary, so it is checked and rethrown here before the
        /// result is returned.
        /// </summary>
        public override bool serialize(global::System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool deserialize(FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Unlike serialize, this call is not followed by a pending-exception check.
        /// </summary>
        public override uint calculate_serialized_size(global::System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
        }

        /// <summary>
        /// The four compute_key overloads differ in the key source, either a serialized payload or
        /// a native sample pointer, and in whether force_md5 is passed. Each calls its own native
        /// function and rethrows any pending error.
        /// </summary>
        public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns a native sample pointer; delete_data is the call that passes such a pointer to
        /// the native delete function.
        /// </summary>
        public override global::System.IntPtr create_data() {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_create_data(swigCPtr);
        }

        public override void delete_data(global::System.IntPtr data) {
            csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_delete_data(swigCPtr, data);
        }

        public override void register_type_object_representation() {
            csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_register_type_object_representation(swigCPtr);
        }

        public override bool is_bounded() {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_is_bounded(swigCPtr);
        }

        public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_is_plain(swigCPtr, (int)data_representation);
        }

        /// <summary>
        /// Builds a sample in memory supplied by the caller and returns the native result directly,
        /// with no pending-exception check.
        /// </summary>
        public override bool construct_sample(global::System.IntPtr memory) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImageMetaData_tPubSubType_construct_sample(swigCPtr, memory);
        }

    }

}
