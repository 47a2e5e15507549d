/*
 * Wraps a native reliable-reader QoS object, following the same ownership pattern as the other
 * wrappers: swigCPtr holds the pointer and swigCMemOwn decides whether Dispose deletes it. The
 * public constructor creates and owns a new native object. The clear method and the two object
 * properties forward to fastddsPINVOKE through swigCPtr. Both getters return non-owning wrappers
 * around members of this object.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    public class RTPSReliableReaderQos : IDisposable
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal RTPSReliableReaderQos(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(RTPSReliableReaderQos obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

        /// <summary>
        /// Returns this wrapper's handle and gives up ownership; it throws when the wrapper does
        /// not own its memory, and returns a zero handle for null.
        /// </summary>
        internal static HandleRef swigRelease(RTPSReliableReaderQos obj)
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

        ~RTPSReliableReaderQos()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the native object only when it is owned, then zeroes the handle; a repeat call
        /// finds the zero handle and stops.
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
                        fastddsPINVOKE.delete_RTPSReliableReaderQos(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public RTPSReliableReaderQos() : this(fastddsPINVOKE.new_RTPSReliableReaderQos(), true)
        {
        }

        /// <summary>
        /// Calls the native clear on the wrapped object; the wrapper itself and its ownership are
        /// unchanged.
        /// </summary>
        public void clear() => fastddsPINVOKE.RTPSReliableReaderQos_clear(swigCPtr);
        public ReaderTimes times
        {
            set
            {
                fastddsPINVOKE.RTPSReliableReaderQos_times_set(swigCPtr, ReaderTimes.getCPtr(value));
            }
            get
            {
                IntPtr cPtr = fastddsPINVOKE.RTPSReliableReaderQos_times_get(swigCPtr);
                // A zero pointer maps to null; otherwise the wrapper does not own the member, so
                // disposing it leaves this object intact.
                return (cPtr == IntPtr.Zero) ? null : new ReaderTimes(cPtr, false);
            }
        }

        public DisablePositiveACKsQosPolicy disable_positive_acks
        {
            set =>
                fastddsPINVOKE.RTPSReliableReaderQos_disable_positive_acks_set(swigCPtr, DisablePositiveACKsQosPolicy.getCPtr(value));
            get
            {
                IntPtr cPtr = fastddsPINVOKE.RTPSReliableReaderQos_disable_positive_acks_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new DisablePositiveACKsQosPolicy(cPtr, false);
            }
        }
        }
}
