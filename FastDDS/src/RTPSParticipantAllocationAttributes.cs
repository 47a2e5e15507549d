/*
 * Wraps a native participant allocation-attributes object in a disposable .NET class and exposes
 * its nested settings as properties. The wrapper keeps the native pointer in swigCPtr and keeps in
 * swigCMemOwn whether it must delete that object. The public constructor creates a new native
 * object and owns it. The internal constructor wraps a pointer handed over by other wrappers.
 * Every property getter wraps the nested member's pointer without ownership, and every setter
 * passes the other wrapper's handle to fastddsPINVOKE. Dispose, or the finalizer, deletes the
 * native object only when this wrapper still owns it.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;
    public class RTPSParticipantAllocationAttributes : IDisposable
    {
        /// <summary>
        /// Native object pointer held in a HandleRef, which keeps this wrapper reachable for the
        /// length of each native call; it is replaced by a zero handle once the wrapper is disposed
        /// or released.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True while this wrapper is responsible for deleting the native object; swigRelease and
        /// Dispose clear it, so this wrapper deletes the object at most once.
        /// </summary>
        protected bool swigCMemOwn;
        internal RTPSParticipantAllocationAttributes(nint cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }
        /// <summary>
        /// Gives the handle to pass into native calls; a null wrapper yields a zero handle instead
        /// of throwing, so a null argument reaches the native side as a null pointer.
        /// </summary>
        internal static HandleRef getCPtr(RTPSParticipantAllocationAttributes obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }
        /// <summary>
        /// Hands ownership of the native object to the caller: the handle is returned, the flag is
        /// cleared and the wrapper is disposed, which zeroes its pointer without deleting anything.
        /// A wrapper that never owned its memory throws, so ownership cannot be passed on twice;
        /// null yields a zero handle.
        /// </summary>
        internal static HandleRef swigRelease(RTPSParticipantAllocationAttributes obj)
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
        /// <summary>
        /// Runs the same cleanup as Dispose, so an owned native object that was never disposed is
        /// still deleted when the wrapper is collected.
        /// </summary>
        ~RTPSParticipantAllocationAttributes() => Dispose(false);
        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                // A zero handle means the wrapper was already disposed or released, so a second
                // Dispose does nothing.
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        // The flag is cleared before the delete call, so even a re-entrant Dispose
                        // cannot delete twice.
                        swigCMemOwn = false;
                        fastddsPINVOKE.delete_RTPSParticipantAllocationAttributes(swigCPtr);
                    }
                    // Non-owning wrappers are zeroed too, so later calls through a disposed
                    // wrapper pass a null pointer rather than a stale one.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }
        public RemoteLocatorsAllocationAttributes locators
        {
            // Passes the handle of the given wrapper to the native setter; a null value arrives as
            // a zero handle via getCPtr.
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_locators_set(swigCPtr, RemoteLocatorsAllocationAttributes.getCPtr(value));
            get
            {
                // The returned pointer is wrapped with ownership false, so disposing the result
                // never deletes the member; a zero pointer is returned as null.
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_locators_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new RemoteLocatorsAllocationAttributes(cPtr, false);
            }
        }

        public ResourceLimitedContainerConfig participants
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_participants_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_participants_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
            }
        }

        public ResourceLimitedContainerConfig readers
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_readers_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_readers_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
            }
        }

        public ResourceLimitedContainerConfig writers
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_writers_set(swigCPtr, ResourceLimitedContainerConfig.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_writers_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new ResourceLimitedContainerConfig(cPtr, false);
            }
        }

        public SendBuffersAllocationAttributes send_buffers
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_send_buffers_set(swigCPtr, SendBuffersAllocationAttributes.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_send_buffers_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new SendBuffersAllocationAttributes(cPtr, false);
            }
        }

        public VariableLengthDataLimits data_limits
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_data_limits_set(swigCPtr, VariableLengthDataLimits.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_data_limits_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new VariableLengthDataLimits(cPtr, false);
            }
        }

        public ContentFilterProperty.AllocationConfiguration content_filter
        {
            set => fastddsPINVOKE.RTPSParticipantAllocationAttributes_content_filter_set(swigCPtr, ContentFilterProperty.AllocationConfiguration.getCPtr(value));
            get
            {
                var cPtr = fastddsPINVOKE.RTPSParticipantAllocationAttributes_content_filter_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new ContentFilterProperty.AllocationConfiguration(cPtr, false);
            }
        }

        /// <summary>
        /// Unlike the property getters, the result is wrapped with ownership true, so each call
        /// yields a separate wrapper that deletes its own native result when disposed.
        /// </summary>
        public ResourceLimitedContainerConfig total_readers() => new(fastddsPINVOKE.RTPSParticipantAllocationAttributes_total_readers(swigCPtr), true);
        public ResourceLimitedContainerConfig total_writers() => new(fastddsPINVOKE.RTPSParticipantAllocationAttributes_total_writers(swigCPtr), true);
        /// <summary>
        /// Creates a fresh native object with its default settings and owns it, so it is deleted on
        /// Dispose or finalization.
        /// </summary>
        public RTPSParticipantAllocationAttributes() : this(fastddsPINVOKE.new_RTPSParticipantAllocationAttributes(), true)
        {
        }
    }
}
