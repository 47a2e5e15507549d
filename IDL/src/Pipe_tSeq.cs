/*
 * Wraps a native sequence of Pipe_t values and leaves ownership and disposal to the base class. It
 * keeps its own unconverted native pointer for the sequence calls. Elements are read through Count
 * and At.
 */
using System;
using System.Runtime.InteropServices;
using FastDDS;

namespace IDL {
  namespace ALVETRO {
    namespace NaviScanOutput {
      public class Pipe_tSeq : _Pipe_tSeq {
        private HandleRef swigCPtr;
        /// <summary>
        /// The base class receives the upcast pointer, while swigCPtr keeps the original one for
        /// the Count and At calls.
        /// </summary>
        internal Pipe_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
          swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(Pipe_tSeq obj) {
          return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        internal static HandleRef swigRelease(Pipe_tSeq obj) {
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

        /// <summary>
        /// Deletes only an owned, non-zero handle and zeroes it afterwards, then always lets the
        /// base class dispose its own state.
        /// </summary>
        protected override void Dispose(bool disposing) {
          lock(this) {
            if (swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                swigCMemOwn = false;
                csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_Pipe_tSeq(swigCPtr);
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
            base.Dispose(disposing);
          }
        }

        public Pipe_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_0(), true) {
        }

        public Pipe_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_1(max), true) {
        }

        /// <summary>
        /// Builds a new owned native sequence from other; a null other is passed as a zero handle.
        /// A native exception raised during the copy is rethrown here.
        /// </summary>
        public Pipe_tSeq(Pipe_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_2(Pipe_tSeq.getCPtr(other)), true) {
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public uint Count() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tSeq_Count(swigCPtr);
        }

        /// <summary>
        /// The returned Pipe_t is built with cMemoryOwn false, so disposing it never deletes the
        /// element. Each call creates a new wrapper.
        /// </summary>
        public Pipe_t At(uint i) {
          return new Pipe_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_Pipe_tSeq_At(swigCPtr, i), false);
        }
      }
    }
  }
}
