/*
 * Wraps a native CommonInstrumentData_t record in a managed class whose accessor pairs call native
 * getters and setters through csharp_fastdds_idlPINVOKE, always passing swigCPtr as the target.
 * Scalar fields (bytes, uints, floats) travel by value. Nested records such as the headers, times,
 * position, orientation and mount go in as native handles obtained from their own getCPtr and come
 * back as new wrappers that do not own their pointer. The swigCMemOwn flag decides whether Dispose
 * or the finalizer deletes the native record, and swigRelease hands that duty to a caller.
 */
using System;
using System.Runtime.InteropServices;

using IDL.ALVETRO.Core;
using IDL.ALVETRO.Geometry;
using FastDDS;

namespace IDL.ALVETRO.NaviScanOutput
{
    public class CommonInstrumentData_t : IDisposable, IRTPSData
    {
        /// <summary>
        /// Native address of the wrapped record, held in a HandleRef tied to this wrapper so the
        /// wrapper stays alive while a native call uses it; it becomes a zero handle once disposed
        /// or released.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True only when this wrapper must delete the native record: the public constructors set
        /// it true, accessor results get false, and Dispose or swigRelease clear it.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Stores the given pointer as is; cMemoryOwn decides whether this wrapper will later
        /// delete it.
        /// </summary>
        internal CommonInstrumentData_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// Lets other wrappers pass this record to native calls; a null argument maps to a zero
        /// pointer instead of throwing.
        /// </summary>
        internal static HandleRef getCPtr(CommonInstrumentData_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Transfers ownership to the caller: the returned HandleRef keeps the old pointer, while
        /// this wrapper is left empty and will not delete it.
        /// </summary>
        internal static HandleRef swigRelease(CommonInstrumentData_t obj)
        {
            if (obj != null)
            {
                // A non-owning wrapper has no ownership to hand over, so the transfer is refused.
                if (!obj.swigCMemOwn)
                    throw new ApplicationException("Cannot release ownership as memory is not owned");
                // The handle must be saved before Dispose, which replaces swigCPtr with a zero
                // handle.
                HandleRef ptr = obj.swigCPtr;
                // Clearing the flag first makes the following Dispose skip the native delete, so
                // the returned pointer stays usable; e.g. an owning wrapper around pointer P
                // returns P and ends with a zero handle.
                obj.swigCMemOwn = false;
                obj.Dispose();
                return ptr;
            }
            else
            {
                return new HandleRef(null, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Frees an owned native record when the garbage collector finalizes a wrapper that was
        /// never disposed.
        /// </summary>
        ~CommonInstrumentData_t()
        {
            Dispose(false);
        }

    	public void Dispose()
        {
          Dispose(true);
          // After an explicit dispose nothing is left for the finalizer, so it is suppressed.
          GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the native record at most once: the zero-handle check makes repeat calls do
        /// nothing, and only an owning wrapper calls the native delete, while a non-owning one just
        /// drops its pointer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          // Locking on the wrapper stops an explicit Dispose on one thread and the finalizer or
          // another Dispose from both reaching the native delete.
          lock(this)
          {
            if(swigCPtr.Handle != IntPtr.Zero)
            {
                if (swigCMemOwn)
                {
                    swigCMemOwn = false;
                    csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_CommonInstrumentData_t(swigCPtr);
                }
                // Zeroing the handle in both branches makes later GetHandle calls return
                // IntPtr.Zero and later accessors pass a zero pointer.
                swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
          }
        }

        /// <summary>
        /// Exposes the raw native address; it is IntPtr.Zero after Dispose or swigRelease, and
        /// unlike getCPtr it does not keep this wrapper alive while the caller uses it.
        /// </summary>
        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        /// <summary>
        /// Creates a new native record and owns it, so disposing this wrapper deletes it.
        /// </summary>
        public CommonInstrumentData_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_0(), true) {
        }

        /// <summary>
        /// Creates a new owned native record from x's record; a null x passes a zero pointer, and
        /// any error the native side recorded is thrown once the new wrapper exists.
        /// </summary>
        public CommonInstrumentData_t(CommonInstrumentData_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_1(CommonInstrumentData_t.getCPtr(x)), true) {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// A null header becomes a zero pointer, and the pending-exception check turns an error
        /// recorded by the native setter into a managed exception before returning.
        /// </summary>
        public void Header(NaviScanHeader_t _Header) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_0(swigCPtr, NaviScanHeader_t.getCPtr(_Header));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Each call builds a separate wrapper that does not own its pointer, so disposing it never
        /// deletes anything.
        /// </summary>
        public NaviScanHeader_t Header() {
            return new NaviScanHeader_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_2(swigCPtr), false);
        }

        public void InstrumentHeader(InstrumentHeader_t _InstrumentHeader) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_0(swigCPtr, InstrumentHeader_t.getCPtr(_InstrumentHeader));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public InstrumentHeader_t InstrumentHeader() {
            return new InstrumentHeader_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_2(swigCPtr), false);
        }

        /// <summary>
        /// Scalar setters pass the value straight through and, unlike the record setters, do not
        /// check for a pending native exception.
        /// </summary>
        public void SensorType(byte _SensorType) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_0(swigCPtr, _SensorType);
        }

        public byte SensorType() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_1(swigCPtr);
        }

        public void SensorIndex(byte _SensorIndex) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_0(swigCPtr, _SensorIndex);
        }

        public byte SensorIndex() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_1(swigCPtr);
        }

        public void Flags(byte _Flags) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_0(swigCPtr, _Flags);
        }

        public byte Flags() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_1(swigCPtr);
        }

        public void VesselId(byte _VesselId) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_0(swigCPtr, _VesselId);
        }

        public byte VesselId() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_1(swigCPtr);
        }

        public void PingNumber(uint _PingNumber) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_0(swigCPtr, _PingNumber);
        }

        public uint PingNumber() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_1(swigCPtr);
        }

        public void NumberOfPoints(uint _NumberOfPoints) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_0(swigCPtr, _NumberOfPoints);
        }

        public uint NumberOfPoints() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_1(swigCPtr);
        }

        public void RelativeTime(RelativeTime_t _RelativeTime) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_0(swigCPtr, RelativeTime_t.getCPtr(_RelativeTime));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public RelativeTime_t RelativeTime() {
            return new RelativeTime_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_1(swigCPtr), false);
        }

        public void AbsoluteTime(NaviScanTimestamp_t _AbsoluteTime) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_0(swigCPtr, NaviScanTimestamp_t.getCPtr(_AbsoluteTime));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public NaviScanTimestamp_t AbsoluteTime() {
            return new NaviScanTimestamp_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_1(swigCPtr), false);
        }

        public void Position(NorthingEasting64f_t _Position) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_0(swigCPtr, NorthingEasting64f_t.getCPtr(_Position));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public NorthingEasting64f_t Position() {
            return new NorthingEasting64f_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_1(swigCPtr), false);
        }

        public void Orientation(Orientation32f_t _Orientation) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_0(swigCPtr, Orientation32f_t.getCPtr(_Orientation));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public Orientation32f_t Orientation() {
            return new Orientation32f_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_1(swigCPtr), false);
        }

        /// <summary>
        /// Float values are forwarded without any range or NaN check on the managed side.
        /// </summary>
        public void Heave(float _Heave) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_0(swigCPtr, _Heave);
        }

        public float Heave() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_1(swigCPtr);
        }

        public void Depth(float _Depth) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_0(swigCPtr, _Depth);
        }

        public float Depth() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_1(swigCPtr);
        }

        public void Altitude(float _Altitude) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_0(swigCPtr, _Altitude);
        }

        public float Altitude() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_1(swigCPtr);
        }

        public void Mount(Pose32f_t _Mount) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_0(swigCPtr, Pose32f_t.getCPtr(_Mount));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Like the other record getters this yields a non-owning wrapper, so passing its result to
        /// swigRelease throws.
        /// </summary>
        public Pose32f_t Mount() {
            return new Pose32f_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_1(swigCPtr), false);
        }

    }

}
