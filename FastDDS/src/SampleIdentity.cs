/*
 * Wraps a native sample identity object and forwards its accessors to fastddsPINVOKE. The public
 * constructors create objects this wrapper owns, including a copy from another identity. The
 * methods that return SampleIdentity, GUID_t or SequenceNumber_t wrap the returned pointer without
 * ownership, except unknown, which returns an owning wrapper. Calls that take another wrapper
 * check for a pending native error afterwards and rethrow it.
 */
namespace FastDDS
{
    using System;
    using System.Runtime.InteropServices;
    public class SampleIdentity : IDisposable
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;
        internal SampleIdentity(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }
        internal static HandleRef getCPtr(SampleIdentity obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }
        /// <summary>
        /// Gives the handle away and disposes the wrapper without deleting; non-owning wrappers
        /// throw and null returns a zero handle.
        /// </summary>
        internal static HandleRef swigRelease(SampleIdentity obj)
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
        ~SampleIdentity() => Dispose(false);
        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an owning wrapper deletes, and only once, because the flag and handle are both
        /// reset under the lock.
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
                        fastddsPINVOKE.delete_SampleIdentity(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }


        public SampleIdentity() : this(fastddsPINVOKE.new_SampleIdentity__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Creates a new owned native object from another identity; the argument's ownership is
        /// left as it was.
        /// </summary>
        public SampleIdentity(SampleIdentity sample_id) : this(fastddsPINVOKE.new_SampleIdentity__SWIG_1(SampleIdentity.getCPtr(sample_id)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Sets the writer GUID and returns a non-owning wrapper around the pointer the native call
        /// gives back, so disposing the result frees nothing.
        /// </summary>
        public SampleIdentity writer_guid(GUID_t guid)
        {
            SampleIdentity ret = new SampleIdentity(fastddsPINVOKE.SampleIdentity_writer_guid__SWIG_0(swigCPtr, GUID_t.getCPtr(guid)), false);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Returns a non-owning wrapper over the stored GUID; unlike the property getters
        /// elsewhere, a zero pointer is not turned into null.
        /// </summary>
        public GUID_t writer_guid()
        {
            GUID_t ret = new GUID_t(fastddsPINVOKE.SampleIdentity_writer_guid__SWIG_1(swigCPtr), false);
            return ret;
        }

        public SampleIdentity sequence_number(SequenceNumber_t seq)
        {
            // Same pattern as the writer_guid overload that takes an argument: the new value is
            // passed by handle, and the returned wrapper does not own its pointer.
            SampleIdentity ret = new SampleIdentity(fastddsPINVOKE.SampleIdentity_sequence_number(swigCPtr, SequenceNumber_t.getCPtr(seq)), false);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public SequenceNumber_t get_sequence_number()
        {
            SequenceNumber_t ret = new SequenceNumber_t(fastddsPINVOKE.SampleIdentity_get_sequence_number(swigCPtr), false);
            return ret;
        }

        /// <summary>
        /// Despite taking no argument, this returns a non-owning wrapper over a sequence number
        /// obtained from the native object, just like get_sequence_number.
        /// </summary>
        public SequenceNumber_t set_sequence_number()
        {
            SequenceNumber_t ret = new SequenceNumber_t(fastddsPINVOKE.SampleIdentity_set_sequence_number(swigCPtr), false);
            return ret;
        }

        /// <summary>
        /// Wrapped with ownership true, so each call produces an independent native object that the
        /// caller should dispose.
        /// </summary>
        public static SampleIdentity unknown() => new SampleIdentity(fastddsPINVOKE.SampleIdentity_unknown(), true);
    }
}
