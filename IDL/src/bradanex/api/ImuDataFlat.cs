/*
 * Holds two wrappers over native Fast DDS objects for ImuDataFlat_t: a topic type and a sequence
 * of samples. Both keep the derived pointer in swigCPtr, pass the upcast pointer to their base,
 * and free the native object in Dispose only while the inherited swigCMemOwn flag is set. The
 * topic type forwards each operation and its handle to csharp_fastdds_idlPINVOKE. The sequence can
 * be created empty, from a max argument, or as a copy of another sequence, and it is read through
 * Count and At, which return wrappers that do not own the elements.
 */
namespace IDL.bradanex.api {
    public class ImuDataFlat_tPubSubType : FastDDS.TopicDataType {
        /// <summary>
        /// Derived native pointer, which becomes a zero handle after Dispose.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        /// <summary>
        /// The base receives the upcast pointer. The HandleRef keeps this wrapper alive during
        /// native calls made with the handle.
        /// </summary>
        internal ImuDataFlat_tPubSubType(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper gives a zero handle.
        /// </summary>
        internal static System.Runtime.InteropServices.HandleRef getCPtr(ImuDataFlat_tPubSubType obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef((object)null, global::System.IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Hands ownership to the caller. The flag is cleared before Dispose, so the native object
        /// survives and only its saved handle is returned. Throws when nothing is owned.
        /// </summary>
        internal static System.Runtime.InteropServices.HandleRef swigRelease(ImuDataFlat_tPubSubType obj) {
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
        /// The flag is cleared first and the handle zeroed afterwards, so repeat calls skip the
        /// delete. base.Dispose runs every time, inside the same lock.
        /// </summary>
        protected override void Dispose(bool disposing) {
            lock(this) {
                if (swigCPtr.Handle != global::System.IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImuDataFlat_tPubSubType(swigCPtr);
                    }
                    swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
                }
                base.Dispose(disposing);
          }
        }

        /// <summary>
        /// Owning instance, so Dispose deletes the object created here.
        /// </summary>
        public ImuDataFlat_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_tPubSubType(), true) {
        }

        /// <summary>
        /// Native errors are left pending and rethrown here once the call returns.
        /// </summary>
        public override bool serialize(global::System.IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool deserialize(FastDDS.SerializedPayload_t payload, global::System.IntPtr data) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// This call is not followed by a pending-exception check.
        /// </summary>
        public override uint calculate_serialized_size(global::System.IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
        }

        /// <summary>
        /// Computes the key from a serialized payload and passes force_md5 through.
        /// </summary>
        public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// The data-pointer overloads compute the key from a native sample instead of a payload.
        /// </summary>
        public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public override bool compute_key(global::System.IntPtr data, FastDDS.InstanceHandle_t ihandle) {
            bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns a native sample pointer; delete_data is the call that frees it.
        /// </summary>
        public override global::System.IntPtr create_data() {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_create_data(swigCPtr);
        }

        public override void delete_data(global::System.IntPtr data) {
            csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_delete_data(swigCPtr, data);
        }

        public override void register_type_object_representation() {
            csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_register_type_object_representation(swigCPtr);
        }

        public override bool is_bounded() {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_is_bounded(swigCPtr);
        }

        public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_is_plain(swigCPtr, (int)data_representation);
        }

        /// <summary>
        /// The native result is returned directly, with no pending-exception check.
        /// </summary>
        public override bool construct_sample(global::System.IntPtr memory) {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tPubSubType_construct_sample(swigCPtr, memory);
        }

    }

    public class ImuDataFlat_tSeq : _ImuDataFlat_tSeq {
        /// <summary>
        /// Derived pointer to the native sequence, kept separate from the upcast pointer held by
        /// _ImuDataFlat_tSeq.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        /// <summary>
        /// The base receives the upcast pointer and this wrapper keeps the original. With
        /// cMemoryOwn true, Dispose deletes the native sequence.
        /// </summary>
        internal ImuDataFlat_tSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        internal static System.Runtime.InteropServices.HandleRef getCPtr(ImuDataFlat_tSeq obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef((object)null, global::System.IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Same ownership hand-off as the topic type: throws unless the sequence is owned, clears
        /// the flag so Dispose leaves the native sequence alive, and returns the saved handle.
        /// </summary>
        internal static System.Runtime.InteropServices.HandleRef swigRelease(ImuDataFlat_tSeq obj) {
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
        /// Deletes the native sequence only while it is owned. Later calls find a zero handle and
        /// go straight to base.Dispose, still under the lock.
        /// </summary>
        protected override void Dispose(bool disposing) {
            lock(this) {
                if (swigCPtr.Handle != global::System.IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_bradanex_api_ImuDataFlat_tSeq(swigCPtr);
                    }
                    swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
                }
                base.Dispose(disposing);
          }
        }

        /// <summary>
        /// Default construction; the wrapper owns the new native sequence.
        /// </summary>
        public ImuDataFlat_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_tSeq__SWIG_0(), true) {
        }

        /// <summary>
        /// Passes max unchanged to the native constructor, which alone decides what it means and
        /// which values it accepts.
        /// </summary>
        public ImuDataFlat_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_tSeq__SWIG_1(max), true) {
        }

        /// <summary>
        /// Uses the other sequence's handle, so a null other sends a zero handle. A pending native
        /// error is checked only after the chained constructor has already wrapped the returned
        /// pointer and taken ownership of it.
        /// </summary>
        public ImuDataFlat_tSeq(ImuDataFlat_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ImuDataFlat_tSeq__SWIG_2(ImuDataFlat_tSeq.getCPtr(other)), true) {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Element count reported by the native sequence, returned as uint.
        /// </summary>
        public uint Count() {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tSeq_Count(swigCPtr);
        }

        /// <summary>
        /// Every call wraps the native element pointer in a new ImuDataFlat_t with ownership set to
        /// false, so disposing that wrapper never frees the element, which stays owned by the
        /// sequence.
        /// </summary>
        public ImuDataFlat_t At(uint i) {
            return new ImuDataFlat_t(csharp_fastdds_idlPINVOKE.bradanex_api_ImuDataFlat_tSeq_At(swigCPtr, i), false);
        }

    }

}
