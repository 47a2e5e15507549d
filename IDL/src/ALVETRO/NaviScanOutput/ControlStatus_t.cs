/*
 * Wraps a native ControlStatus_t record in a managed class that calls native accessors through
 * csharp_fastdds_idlPINVOKE, with the same ownership scheme as CommonInstrumentData_t: swigCMemOwn
 * decides whether Dispose or the finalizer deletes the record, and swigRelease passes that duty to
 * a caller. Header and InstrumentHeader travel as native handles and come back as non-owning
 * wrappers, while Data crosses as a string.
 */
using System;
using System.Runtime.InteropServices;

using FastDDS;

namespace IDL.ALVETRO.NaviScanOutput
{
    public class ControlStatus_t : IDisposable, IRTPSData
    {
        private HandleRef swigCPtr;
        /// <summary>
        /// True only for wrappers that must delete the native record; constructors that create a
        /// record set it, and Dispose or swigRelease clear it.
        /// </summary>
        protected bool swigCMemOwn;

        internal ControlStatus_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(ControlStatus_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Throws for a non-owning wrapper; otherwise it returns the old handle and leaves this
        /// wrapper empty without deleting the record.
        /// </summary>
        internal static HandleRef swigRelease(ControlStatus_t obj)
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
            else
            {
                return new HandleRef(null, IntPtr.Zero);
            }
        }

        ~ControlStatus_t()
        {
            Dispose(false);
        }

    	public void Dispose()
        {
          Dispose(true);
          GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls find a zero handle and do nothing; only an owning wrapper issues the native
        /// delete, under a lock on the wrapper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          lock(this)
          {
            if(swigCPtr.Handle != IntPtr.Zero)
            {
                if (swigCMemOwn)
                {
                    swigCMemOwn = false;
                    csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ControlStatus_t(swigCPtr);
                }
                swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
          }
        }

        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        public ControlStatus_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_0(), true) {
        }

        /// <summary>
        /// A null x passes a zero pointer; an error recorded by the native side is rethrown after
        /// the new record has been adopted.
        /// </summary>
        public ControlStatus_t(ControlStatus_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_1(ControlStatus_t.getCPtr(x)), true) {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void Header(NaviScanHeader_t _Header) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_0(swigCPtr, NaviScanHeader_t.getCPtr(_Header));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The returned wrapper never deletes its pointer, so calling swigRelease on it throws.
        /// </summary>
        public NaviScanHeader_t Header() {
            return new NaviScanHeader_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_2(swigCPtr), false);
        }

        public void InstrumentHeader(InstrumentHeader_t _InstrumentHeader) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_0(swigCPtr, InstrumentHeader_t.getCPtr(_InstrumentHeader));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public InstrumentHeader_t InstrumentHeader() {
            return new InstrumentHeader_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_2(swigCPtr), false);
        }

        /// <summary>
        /// The interop layer marshals the managed string for the native setter, and any error the
        /// setter records is rethrown here.
        /// </summary>
        public void Data(string _Data) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_0(swigCPtr, _Data);
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns a managed string from the interop layer, so no native handle or ownership is
        /// involved.
        /// </summary>
        public string Data() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_1(swigCPtr);
        }

    }

}
