/*
 * Lets managed code use a native Fast DDS topic data type for Pipe_t wherever a TopicDataType is
 * expected. Each override passes its arguments and the native handle in swigCPtr to a matching
 * function in csharp_fastdds_idlPINVOKE, converting enums to int. After serialize, deserialize and
 * the four compute_key overloads, an exception recorded on the native side is rethrown in managed
 * code. The other overrides return the native result with no such check. Dispose deletes the
 * native object only while this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;
using FastDDS;

namespace IDL {
  namespace ALVETRO {
    namespace NaviScanOutput {
      public class Pipe_tPubSubType : TopicDataType {
        /// <summary>
        /// Pointer to the native object as this derived type, kept apart from the pointer given to
        /// the base class. HandleRef keeps this wrapper reachable by the garbage collector while a
        /// native call that received it is running.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// The base class gets the pointer converted by the Upcast function, while this class keeps
        /// the unconverted one for its own native calls. cMemoryOwn decides whether Dispose deletes
        /// the native object.
        /// </summary>
        internal Pipe_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
          swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper yields a zero handle, so the native function receives a null pointer
        /// instead of a managed null dereference.
        /// </summary>
        internal static HandleRef getCPtr(Pipe_tPubSubType obj) {
          return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Hands ownership to the caller by copying the handle, clearing the ownership flag, then
        /// disposing. Dispose therefore only zeroes this wrapper's handle and leaves the native
        /// object alive for the caller. A non-owning wrapper throws here.
        /// </summary>
        internal static HandleRef swigRelease(Pipe_tPubSubType obj) {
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

        /// <summary>
        /// The flag is cleared before the native delete and the handle zeroed after it, so a second
        /// call deletes nothing. The lock stops two threads from both passing the ownership check.
        /// base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing) {
          lock(this) {
            if (swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                swigCMemOwn = false;
                csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Pipe_tPubSubType(swigCPtr);
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
            base.Dispose(disposing);
          }
        }

        /// <summary>
        /// Creates a new native object that this wrapper owns.
        /// </summary>
        public Pipe_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_tPubSubType(), true) {
        }

        public override bool serialize(IntPtr data, SerializedPayload_t payload, DataRepresentationId_t data_representation) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_serialize(swigCPtr, data, SerializedPayload_t.getCPtr(payload), (int)data_representation);
          // Turns a native exception recorded during the call into a managed one before ret is
          // returned.
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public override bool deserialize(SerializedPayload_t payload, IntPtr data) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_deserialize(swigCPtr, SerializedPayload_t.getCPtr(payload), data);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>
        /// Returns the native size with no pending-exception check.
        /// </summary>
        public override uint calculate_serialized_size(IntPtr data, DataRepresentationId_t data_representation) {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
        }

        public override bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle, bool force_md5) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_0(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle), force_md5);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public override bool compute_key(SerializedPayload_t payload, InstanceHandle_t ihandle) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_1(swigCPtr, SerializedPayload_t.getCPtr(payload), InstanceHandle_t.getCPtr(ihandle));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public override bool compute_key(IntPtr data, InstanceHandle_t ihandle, bool force_md5) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_2(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle), force_md5);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public override bool compute_key(IntPtr data, InstanceHandle_t ihandle) {
          bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_3(swigCPtr, data, InstanceHandle_t.getCPtr(ihandle));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>
        /// The returned pointer is not wrapped or tracked by any managed object; delete_data takes
        /// such a pointer back.
        /// </summary>
        public override IntPtr create_data() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_create_data(swigCPtr);
        }

        public override void delete_data(IntPtr data) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_delete_data(swigCPtr, data);
        }

        public override void register_type_object_representation() {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_register_type_object_representation(swigCPtr);
        }

        public override bool is_bounded() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_bounded(swigCPtr);
        }

        public override bool is_plain(DataRepresentationId_t data_representation) {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_plain(swigCPtr, (int)data_representation);
        }

        public override bool construct_sample(IntPtr memory) {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tPubSubType_construct_sample(swigCPtr, memory);
        }
      }
    }
  }
}
