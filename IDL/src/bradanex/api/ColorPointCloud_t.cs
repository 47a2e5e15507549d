/*
 * Wraps a native colour point cloud record holding an identifier, a timestamp, a sample number and
 * a point list. It uses the same owned-or-borrowed handle and locked dispose scheme as
 * CameraSettings_t. Each field has a setter and a getter that call the native side. Getters for
 * structured fields return wrappers built with the ownership flag false.
 */
namespace IDL.bradanex.api
{
    using FastDDS;
    using IDL.bradanex.api;

    using System;
    using System.Runtime.InteropServices;

    public class ColorPointCloud_t : IDisposable, IRTPSData
    {
        /// <summary>
        /// Native object handle, shared by every accessor and zeroed on dispose or release.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// Set when this wrapper must delete the native object itself.
        /// </summary>
        protected bool swigCMemOwn;

        internal ColorPointCloud_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(ColorPointCloud_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Clears ownership before disposing, so the caller receives a live pointer while this
        /// wrapper is left empty. Throws if the memory was never owned.
        /// </summary>
        internal static HandleRef swigRelease(ColorPointCloud_t obj)
        {
            if (obj != null)
            {
                if (!obj.swigCMemOwn)
                    throw new ApplicationException("Cannot release ownership as memory is not owned");
                HandleRef ptr = obj.swigCPtr;
                obj.swigCMemOwn = false;
                obj.Dispose();
                return ptr;
            }
            return new HandleRef(null, IntPtr.Zero);
        }

        ~ColorPointCloud_t()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Makes the handle check and the flag clear atomic, so the native delete cannot run
            // twice.
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_bradanex_api_ColorPointCloud_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }
        
        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        public ColorPointCloud_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ColorPointCloud_t__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Copy constructor; a null source becomes a zero pointer, and a pending native exception
        /// is rethrown.
        /// </summary>
        public ColorPointCloud_t(ColorPointCloud_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_ColorPointCloud_t__SWIG_1(ColorPointCloud_t.getCPtr(x)), true)
        {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void serial_id(fixed_string_100 _serial_id)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
            // Rethrows any exception the native setter left pending, so a failed assignment
            // surfaces here and is not ignored.
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public fixed_string_100 serial_id()
        {
            // The returned fixed_string_100 is built with ownership false and is not marked to
            // delete this cloud's memory.
            return new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_serial_id__SWIG_2(swigCPtr), false);
        }

        public void timestamp(TimeStamp_t _timestamp)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_timestamp__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_timestamp));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public TimeStamp_t timestamp()
        {
            return new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_timestamp__SWIG_2(swigCPtr), false);
        }

        /// <summary>
        /// Stores a 64-bit value with no range check on the managed side.
        /// </summary>
        public void sample_id(long _sample_id)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_sample_id__SWIG_0(swigCPtr, _sample_id);
        }

        public long sample_id()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_sample_id__SWIG_1(swigCPtr);
        }

        public void points(ColorPoint_t_vector _points)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_points__SWIG_0(swigCPtr, ColorPoint_t_vector.getCPtr(_points));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The returned vector wrapper does not own its memory. Reading and writing through it goes
        /// to native storage and does not give a managed copy.
        /// </summary>
        public ColorPoint_t_vector points()
        {
            return new ColorPoint_t_vector(csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_points__SWIG_2(swigCPtr), false);
        }

        /// <summary>
        /// String overload of serial_id that passes managed text straight to a separate native
        /// entry point, without building a fixed_string_100 first.
        /// </summary>
        public void serial_id(string value)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_ColorPointCloud_t_serial_id__SWIG_3(swigCPtr, value); if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }
    }
}
