/*
 * Wraps a native sequence of SampleInfo records. The class offers constructors for an empty
 * sequence, a size argument and a copy, each owning the native object it creates. Count and At
 * read from the wrapped sequence through fastddsPINVOKE, with At returning non-owning element
 * wrappers. Dispose deletes the native sequence only while swigCMemOwn is true.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    public class SampleInfoSeq : IDisposable
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal SampleInfoSeq(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(SampleInfoSeq obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

        /// <summary>
        /// Passes ownership of the sequence out and disposes this wrapper without deleting; a
        /// non-owning wrapper throws.
        /// </summary>
        internal static HandleRef swigRelease(SampleInfoSeq obj)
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

        ~SampleInfoSeq()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the owned sequence once; element wrappers returned earlier by At do not own
        /// anything and are not tracked here.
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
                        fastddsPINVOKE.delete_SampleInfoSeq(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public SampleInfoSeq() : this(fastddsPINVOKE.new_SampleInfoSeq__SWIG_0(), true)
        {
        }

        /// <summary>
        /// The int argument is forwarded unchanged to the native constructor, and the sequence
        /// created is owned by this wrapper.
        /// </summary>
        public SampleInfoSeq(int max) : this(fastddsPINVOKE.new_SampleInfoSeq__SWIG_1(max), true)
        {
        }

        /// <summary>
        /// Copies another sequence into a new owned native object, then rethrows any error the
        /// native copy recorded.
        /// </summary>
        public SampleInfoSeq(SampleInfoSeq other) : this(fastddsPINVOKE.new_SampleInfoSeq__SWIG_2(SampleInfoSeq.getCPtr(other)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Reads the element count natively; for example, a loop from 0 to Count() - 1 visits each
        /// element through At.
        /// </summary>
        public uint Count() => fastddsPINVOKE.SampleInfoSeq_Count(swigCPtr);
        /// <summary>
        /// Wraps the element pointer with ownership false and does not map zero to null, so the
        /// result is never null; disposing it leaves the sequence untouched.
        /// </summary>
        public SampleInfo At(uint i)
        {
            var result = new SampleInfo(fastddsPINVOKE.SampleInfoSeq_At(swigCPtr, i), false);
            return result;
        }
    }
}
