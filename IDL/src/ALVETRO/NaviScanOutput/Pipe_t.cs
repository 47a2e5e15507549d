/*
 * Wraps a native pipe record: common instrument data, a centre position, raw X and Z, signal
 * strength, quality and diameter in centimetres. Ownership and disposal work as in
 * NaviScanHeader_t: swigCMemOwn decides whether Dispose or the finalizer deletes the native
 * object, and swigRelease hands that duty to the caller. Scalar fields are passed by value through
 * paired native getter and setter calls. Setters that take a nested record pass its handle and
 * rethrow any pending native exception. Getters that return a nested record wrap the returned
 * pointer without owning it, so disposing that wrapper never deletes it.
 */
namespace IDL.ALVETRO.NaviScanOutput {
    using System;
    using System.Runtime.InteropServices;

    public class Pipe_t : IDisposable , FastDDS.IRTPSData {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        internal Pipe_t(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(Pipe_t obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Clears ownership before Dispose, so the native object survives and only this wrapper's
        /// handle is zeroed; throws if this wrapper never owned it.
        /// </summary>
        internal static HandleRef swigRelease(Pipe_t obj) {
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

        ~Pipe_t() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // The lock stops the finalizer and an explicit Dispose from both deleting; later calls
            // see a zero handle and skip.
            lock(this) {
                if(swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        swigCMemOwn = false;
                        csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Pipe_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }
        public IntPtr GetHandle()
        {
            return swigCPtr.Handle;
        }

        public Pipe_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_0(), true) {
        }

        /// <summary>
        /// A null x is passed as a zero handle; any exception the native copy leaves pending is
        /// rethrown after this wrapper already owns the result.
        /// </summary>
        public Pipe_t(Pipe_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_1(Pipe_t.getCPtr(x)), true) {
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
            // A null argument reaches the native side as a zero handle; an error reported there
            // surfaces as the rethrown pending exception.
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public CommonInstrumentData_t CommonInstrumentData() {
            // The returned wrapper is created with ownership false, so disposing it frees nothing;
            // the pointer's lifetime is governed by the native side.
            return new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
        }

        public void CenterOfPipe(global::IDL.ALVETRO.Geometry.Position32f_t _CenterOfPipe) {
            // Same null and pending-exception handling as the CommonInstrumentData setter.
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_0(swigCPtr, global::IDL.ALVETRO.Geometry.Position32f_t.getCPtr(_CenterOfPipe));
            if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public global::IDL.ALVETRO.Geometry.Position32f_t CenterOfPipe() {
            // Non-owning like CommonInstrumentData(): disposing the result only zeroes its own
            // handle.
            return new global::IDL.ALVETRO.Geometry.Position32f_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_1(swigCPtr), false);
        }

        public void RawX(float _RawX) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_0(swigCPtr, _RawX);
        }

          public float RawX() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_1(swigCPtr);
        }

        public void RawZ(float _RawZ) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_0(swigCPtr, _RawZ);
        }

          public float RawZ() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_1(swigCPtr);
        }

        public void SignalStrength(float _SignalStrength) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_0(swigCPtr, _SignalStrength);
        }

          public float SignalStrength() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_1(swigCPtr);
        }

        public void Quality(ushort _Quality) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_0(swigCPtr, _Quality);
        }

          public ushort Quality() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_1(swigCPtr);
        }

        /// <summary>
        /// A ushort caps the value at 65535, so any diameter above that cannot be stored.
        /// </summary>
        public void PipeDiameterInCm(ushort _PipeDiameterInCm) {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_0(swigCPtr, _PipeDiameterInCm);
        }

          public ushort PipeDiameterInCm() {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_1(swigCPtr);
        }
    }
}
