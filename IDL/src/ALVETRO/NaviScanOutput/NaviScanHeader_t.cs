/*
 * Wraps a native header record that holds a packet id and a packet number, and reads or writes
 * each field through a native call on the pointer kept in swigCPtr. The swigCMemOwn flag decides
 * whether Dispose or the finalizer deletes the native object; swigRelease passes that duty to the
 * caller. The public constructors create a new native object and own it. The copy constructor
 * copies another header and rethrows any exception left pending by the native copy.
 */
namespace IDL.ALVETRO.NaviScanOutput {
    using System;
    using System.Runtime.InteropServices;

    public class NaviScanHeader_t : IDisposable , FastDDS.IRTPSData {
        /// <summary>
        /// Pointer to the native object, reset to zero once disposed; HandleRef keeps this wrapper
        /// reachable until each native call returns.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True only when this wrapper must delete the native object itself.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing pointer without copying it; pass false for objects whose lifetime is
        /// managed elsewhere.
        /// </summary>
        internal NaviScanHeader_t(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper yields a zero handle, so the native side receives a null pointer.
        /// </summary>
        internal static HandleRef getCPtr(NaviScanHeader_t obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Clears the owning flag before Dispose, so Dispose only zeroes this wrapper's handle and
        /// the returned handle still points at a live native object.
        /// </summary>
        internal static HandleRef swigRelease(NaviScanHeader_t obj) {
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

        ~NaviScanHeader_t() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // The lock keeps an explicit Dispose and the finalizer from deleting twice; a second
            // call finds a zero handle and does nothing.
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_NaviScanHeader_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }
        /// <summary>
        /// Returns IntPtr.Zero after disposal.
        /// </summary>
        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        public NaviScanHeader_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_0(), true) {
        }

        public NaviScanHeader_t(NaviScanHeader_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_1(NaviScanHeader_t.getCPtr(x)), true) {
            // The check runs after this wrapper already owns the new native object.
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The enum crosses the boundary as an int; the getter casts it back unchecked, so an
        /// unknown value such as 99 comes back as (PacketId_t)99.
        /// </summary>
        public void PacketId(PacketId_t _PacketId) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_0(swigCPtr, (int)_PacketId);
        }

          public PacketId_t PacketId() {
            return (PacketId_t)csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_1(swigCPtr);
        }

        public void PacketNumber(UInt32 _PacketNumber) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_0(swigCPtr, _PacketNumber);
        }

          public UInt32 PacketNumber() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_1(swigCPtr);
        }
    }
}
