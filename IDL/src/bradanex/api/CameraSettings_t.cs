/*
 * Wraps a native camera settings object behind a managed handle and exposes each setting as an
 * overloaded pair: a one-argument method writes the value through a P/Invoke call, and the
 * no-argument method reads it back. The swigCPtr handle and the swigCMemOwn flag are shared by
 * every accessor and by disposal. After Dispose the handle is zero, so later accessor calls pass a
 * null pointer to the native side.
 */
namespace IDL.bradanex.api
{
    using FastDDS;
    using IDL.bradanex.api;

    using System;
    using System.Runtime.InteropServices;

    public class CameraSettings_t : IDisposable, IRTPSData
    {
        /// <summary>
        /// Handle to the native object; HandleRef keeps this wrapper reachable until each native
        /// call that receives it has returned.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True when this wrapper must delete the native object; it is cleared before the delete so
        /// the delete happens at most once.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing native pointer; cMemoryOwn decides whether Dispose or the finalizer
        /// will delete it.
        /// </summary>
        internal CameraSettings_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(CameraSettings_t obj)
        {
            // A null wrapper maps to a zero handle, so native calls receive a null pointer instead
            // of this method throwing.
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Hands the native pointer to a new owner. Clearing the flag before Dispose makes Dispose
        /// only zero this wrapper's handle and skip the delete, so the returned pointer is still
        /// live. Throws if this wrapper does not own the memory; a null argument gives a zero
        /// handle.
        /// </summary>
        internal static HandleRef swigRelease(CameraSettings_t obj)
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

        /// <summary>
        /// Runs only for wrappers never disposed explicitly, and deletes the native object only if
        /// it is still owned.
        /// </summary>
        ~CameraSettings_t()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from repeating the work after an explicit dispose.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // The lock makes checking and clearing the handle and flag one step, so two disposers
            // cannot both reach the delete.
            lock (this)
            {
                // A zero handle means already disposed or released, so repeated Dispose calls do
                // nothing.
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_bradanex_api_CameraSettings_t(swigCPtr);
                    }
                    // The handle is zeroed even when not owned, so a borrowing wrapper stops
                    // pointing at memory it never controlled.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }
        
        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        /// <summary>
        /// Creates a new native object that this wrapper owns.
        /// </summary>
        public CameraSettings_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_t__SWIG_0(), true)
        {
        }

        /// <summary>
        /// A null x becomes a zero pointer. Any exception the native copy left pending is rethrown
        /// here.
        /// </summary>
        public CameraSettings_t(CameraSettings_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_CameraSettings_t__SWIG_1(CameraSettings_t.getCPtr(x)), true)
        {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The accessors read and write native memory directly; nothing is cached on the managed
        /// side.
        /// </summary>
        public void frame_rate_hz(int _frame_rate_hz)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_0(swigCPtr, _frame_rate_hz);
        }

        public int frame_rate_hz()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_1(swigCPtr);
        }
        
        public void exposure_time_ms(float _exposure_time_ms)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_0(swigCPtr, _exposure_time_ms);
        }

        public float exposure_time_ms()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_1(swigCPtr);
        }
        
        public void gain_db(sbyte _gain_db)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_gain_db__SWIG_0(swigCPtr, _gain_db);
        }

        public sbyte gain_db()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_gain_db__SWIG_1(swigCPtr);
        }

        public void undistort(bool _undistort)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_undistort__SWIG_0(swigCPtr, _undistort);
        }

        public bool undistort()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_undistort__SWIG_1(swigCPtr);
        }

        public void auto_exposure(AutoExposureSettings_t _auto_exposure)
        {
            // The argument's handle is passed, and a null argument becomes a zero pointer.
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_exposure__SWIG_0(swigCPtr, AutoExposureSettings_t.getCPtr(_auto_exposure));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public AutoExposureSettings_t auto_exposure()
        {
            // Passes false as the ownership flag, so the returned wrapper is not marked as owning
            // the memory it refers to.
            return new AutoExposureSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_exposure__SWIG_2(swigCPtr), false);
        }

        public void auto_gain(AutoGainSettings_t _auto_gain)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_gain__SWIG_0(swigCPtr, AutoGainSettings_t.getCPtr(_auto_gain));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public AutoGainSettings_t auto_gain()
        {
            return new AutoGainSettings_t(csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_gain__SWIG_2(swigCPtr), false);
        }

        public void auto_whitebalance(bool _auto_whitebalance)
        {
            csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_0(swigCPtr, _auto_whitebalance);
        }

        public bool auto_whitebalance()
        {
            return csharp_fastdds_idlPINVOKE.bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_1(swigCPtr);
        }
    }
}
