/*
 * Wraps a native time value and forwards its conversions and accessors to fastddsPINVOKE. Each
 * public constructor creates a native object that this wrapper owns; the Time_t and
 * SWIGTYPE_p_long_double overloads check for a pending native error right after construction.
 * Getters and setters come in overload pairs that take no argument to read and one argument to
 * write. Dispose deletes the native object only while swigCMemOwn is true.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    public class RTPSTime_t : IDisposable
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal RTPSTime_t(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper becomes a zero handle, which is how now and the Time_t calls receive a
        /// null argument.
        /// </summary>
        internal static HandleRef getCPtr(RTPSTime_t obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

        internal static HandleRef swigRelease(RTPSTime_t obj)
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

        ~RTPSTime_t()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the owned native object once and zeroes the handle, so later calls on a disposed
        /// wrapper pass a null pointer.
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
                        fastddsPINVOKE.delete_RTPSTime_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        public RTPSTime_t() : this(fastddsPINVOKE.new_RTPSTime_t__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Builds the native value from a seconds count and a fraction passed straight through; the
        /// wrapper owns the result.
        /// </summary>
        public RTPSTime_t(int sec, uint frac) : this(fastddsPINVOKE.new_RTPSTime_t__SWIG_1(sec, frac), true)
        {
        }

        public RTPSTime_t(SWIGTYPE_p_long_double sec) : this(fastddsPINVOKE.new_RTPSTime_t__SWIG_2(SWIGTYPE_p_long_double.getCPtr(sec)), true)
        {
            // The native call can record an error instead of throwing; this check rethrows it as a
            // .NET exception as soon as construction returns.
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public RTPSTime_t(Time_t time) : this(fastddsPINVOKE.new_RTPSTime_t__SWIG_3(Time_t.getCPtr(time)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The nanosecond count is computed natively from the wrapped value; from_ns writes a count
        /// back into the same object.
        /// </summary>
        public long to_ns() => fastddsPINVOKE.RTPSTime_t_to_ns(swigCPtr);
        public void from_ns(long nanosecs) => fastddsPINVOKE.RTPSTime_t_from_ns(swigCPtr, nanosecs);
        /// <summary>
        /// Each accessor pair reads with no argument and overwrites the native field with one
        /// argument, acting on this wrapper's object in place.
        /// </summary>
        public int seconds() => fastddsPINVOKE.RTPSTime_t_seconds__SWIG_0(swigCPtr);
        public void seconds(int sec) => fastddsPINVOKE.RTPSTime_t_seconds__SWIG_1(swigCPtr, sec);
        public uint nanosec() => fastddsPINVOKE.RTPSTime_t_nanosec__SWIG_0(swigCPtr);
        public void nanosec(uint nanos) => fastddsPINVOKE.RTPSTime_t_nanosec__SWIG_1(swigCPtr, nanos);
        public uint fraction() => fastddsPINVOKE.RTPSTime_t_fraction__SWIG_0(swigCPtr);
        public void fraction(uint frac) => fastddsPINVOKE.RTPSTime_t_fraction__SWIG_1(swigCPtr, frac);

        /// <summary>
        /// Returns an owning Time_t, so each call yields a separate native object that the caller
        /// should dispose.
        /// </summary>
        public Time_t to_duration_t() => new Time_t(fastddsPINVOKE.RTPSTime_t_to_duration_t(swigCPtr), true);

        /// <summary>
        /// Writes the converted duration into this object, then rethrows any error the native call
        /// recorded.
        /// </summary>
        public void from_duration_t(Time_t duration) {
      fastddsPINVOKE.RTPSTime_t_from_duration_t(swigCPtr, Time_t.getCPtr(duration));
      if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Static and result-by-argument: the caller passes an existing wrapper and the native call
    /// fills it in, so a null ret sends a zero handle.
    /// </summary>
    public static void now(RTPSTime_t ret) { 
      fastddsPINVOKE.RTPSTime_t_now(RTPSTime_t.getCPtr(ret));
      if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    }
    }
}
