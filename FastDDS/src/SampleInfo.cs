/*
 * Wraps a native per-sample information record and exposes each field as a property backed by
 * fastddsPINVOKE accessors on swigCPtr. State fields cross the boundary as ushort and are cast to
 * and from their enum types. Counters and ranks pass as int, and valid_data passes as bool. Fields
 * of object type are read as non-owning wrappers of the member pointer, with zero mapped to null,
 * and are written by passing another wrapper's handle. The public constructor creates an owned
 * native record, and Dispose deletes it only while swigCMemOwn is true.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    public class SampleInfo : IDisposable
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal SampleInfo(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(SampleInfo obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

        /// <summary>
        /// Transfers ownership out; throws for a non-owning wrapper, returns a zero handle for
        /// null.
        /// </summary>
        internal static HandleRef swigRelease(SampleInfo obj)
        {
            if (obj != null)
            {
                if (!obj.swigCMemOwn)
                {
                    throw new ApplicationException("Cannot release ownership as memory is not owned");
                }
                var result = obj.swigCPtr;
                obj.swigCMemOwn = false;
                obj.Dispose();
                return result;
            }
            else
            {
                return new HandleRef(null, IntPtr.Zero);
            }
        }

        ~SampleInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Owned records are deleted once and the handle is zeroed; wrappers obtained from
        /// SampleInfoSeq.At are non-owning, so disposing them only zeroes the handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        fastddsPINVOKE.delete_SampleInfo(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public SampleStateKind sample_state
        {
            // The enum is narrowed to ushort for the native call, so a value outside the ushort
            // range is truncated by the cast.
            set => fastddsPINVOKE.SampleInfo_sample_state_set(swigCPtr, (ushort)value);
            // The raw ushort is cast back without validation, so a number that no enum member
            // names still comes back as that number.
            get => (SampleStateKind)fastddsPINVOKE.SampleInfo_sample_state_get(swigCPtr);
        }

        /// <summary>
        /// Uses the same ushort round trip as sample_state.
        /// </summary>
        public ViewStateKind view_state
        {
            set => fastddsPINVOKE.SampleInfo_view_state_set(swigCPtr, (ushort)value);
            get => (ViewStateKind)fastddsPINVOKE.SampleInfo_view_state_get(swigCPtr);
        }

        /// <summary>
        /// Uses the same ushort round trip as sample_state.
        /// </summary>
        public InstanceStateKind instance_state
        {
            set => fastddsPINVOKE.SampleInfo_instance_state_set(swigCPtr, (ushort)value);
            get => (InstanceStateKind)fastddsPINVOKE.SampleInfo_instance_state_get(swigCPtr);
        }

        /// <summary>
        /// Plain int field; the value is passed by value in both directions.
        /// </summary>
        public int disposed_generation_count
        {
            set => fastddsPINVOKE.SampleInfo_disposed_generation_count_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_disposed_generation_count_get(swigCPtr);
        }

        public int no_writers_generation_count
        {
            set => fastddsPINVOKE.SampleInfo_no_writers_generation_count_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_no_writers_generation_count_get(swigCPtr);
        }

        /// <summary>
        /// Ranks are stored as int exactly as given; this wrapper applies no range checks.
        /// </summary>
        public int sample_rank
        {
            set => fastddsPINVOKE.SampleInfo_sample_rank_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_sample_rank_get(swigCPtr);
        }

        public int generation_rank
        {
            set => fastddsPINVOKE.SampleInfo_generation_rank_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_generation_rank_get(swigCPtr);
        }

        public int absolute_generation_rank
        {
            set => fastddsPINVOKE.SampleInfo_absolute_generation_rank_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_absolute_generation_rank_get(swigCPtr);
        }

        /// <summary>
        /// The timestamp is written by passing the given wrapper's handle, so null arrives natively
        /// as a zero pointer.
        /// </summary>
        public RTPSTime_t source_timestamp
        {
            set => fastddsPINVOKE.SampleInfo_source_timestamp_set(swigCPtr, RTPSTime_t.getCPtr(value));
            get
            {
                // Wraps the embedded timestamp without ownership; a zero pointer yields null.
                var cPtr = fastddsPINVOKE.SampleInfo_source_timestamp_get(swigCPtr);
                var result = cPtr == IntPtr.Zero ? null : new RTPSTime_t(cPtr, false);
                return result;
            }
        }

        public RTPSTime_t reception_timestamp
        {
            set => fastddsPINVOKE.SampleInfo_reception_timestamp_set(swigCPtr, RTPSTime_t.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.SampleInfo_reception_timestamp_get(swigCPtr);
                var result = cPtr == IntPtr.Zero ? null : new RTPSTime_t(cPtr, false);
                return result;
            }
        }

        /// <summary>
        /// Handles are set by passing a wrapper's handle and read back as non-owning wrappers.
        /// </summary>
        public InstanceHandle_t instance_handle
        {
            set => fastddsPINVOKE.SampleInfo_instance_handle_set(swigCPtr, InstanceHandle_t.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.SampleInfo_instance_handle_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new InstanceHandle_t(cPtr, false);
            }
        }

        public InstanceHandle_t publication_handle
        {
            set => fastddsPINVOKE.SampleInfo_publication_handle_set(swigCPtr, InstanceHandle_t.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.SampleInfo_publication_handle_get(swigCPtr);
                return cPtr == IntPtr.Zero ? null : new InstanceHandle_t(cPtr, false);
            }
        }

        /// <summary>
        /// Passed as a plain bool in both directions with no wrapper.
        /// </summary>
        public bool valid_data
        {
            set => fastddsPINVOKE.SampleInfo_valid_data_set(swigCPtr, value);
            get => fastddsPINVOKE.SampleInfo_valid_data_get(swigCPtr);
        }

        public SampleIdentity sample_identity
        {
            set => fastddsPINVOKE.SampleInfo_sample_identity_set(swigCPtr, SampleIdentity.getCPtr(value));
            get
            {
                // Wraps the embedded identity without ownership, so disposing the result does not
                // touch this record.
                var cPtr = fastddsPINVOKE.SampleInfo_sample_identity_get(swigCPtr);
                var result = cPtr == IntPtr.Zero ? null : new SampleIdentity(cPtr, false);
                return result;
            }
        }

        public SampleIdentity related_sample_identity
        {
            // Same handle-in, non-owning-out pattern as sample_identity.
            set => fastddsPINVOKE.SampleInfo_related_sample_identity_set(swigCPtr, SampleIdentity.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.SampleInfo_related_sample_identity_get(swigCPtr);
                var result = cPtr == IntPtr.Zero ? null : new SampleIdentity(cPtr, false);
                return result;
            }
        }
        /// <summary>
        /// Creates and owns a new native record, which Dispose or the finalizer deletes.
        /// </summary>
        public SampleInfo() : this(fastddsPINVOKE.new_SampleInfo(), true)
        {
        }
    }
}
