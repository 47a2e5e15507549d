/*
 * Wraps one native polar scan point with Tilt and Bearing as signed ints and Intensity and Range
 * as unsigned ints. Each property get or set goes straight to native memory through
 * csharp_fastdds_idlPINVOKE. No value is cached in the wrapper, so two wrappers over the same
 * native point see each other's writes. Disposal deletes the point only when owned, with a
 * finalizer as fallback.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL {
  namespace ALVETRO {
    namespace NaviScanOutput {
      public class ScanLaserPolarPoint_t : IDisposable {
        private HandleRef swigCPtr;
        /// <summary>
        /// True only when this wrapper must delete the native point, as for the public constructor.
        /// </summary>
        protected bool swigCMemOwn;

        internal ScanLaserPolarPoint_t(IntPtr cPtr, bool cMemoryOwn) {
          swigCMemOwn = cMemoryOwn;
          swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(ScanLaserPolarPoint_t obj) {
          return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Returns the handle for the caller to own. Clearing the flag first means the Dispose call
        /// only zeroes this wrapper's handle.
        /// </summary>
        internal static HandleRef swigRelease(ScanLaserPolarPoint_t obj) {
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
        /// If Dispose is never called, an owned point is still deleted when the wrapper is
        /// collected.
        /// </summary>
        ~ScanLaserPolarPoint_t() {
          Dispose(false);
        }

        public void Dispose() {
          Dispose(true);
          // Once disposed there is nothing left to free, so the finalizer is skipped.
          GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
          lock(this) {
            if (swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                swigCMemOwn = false;
                csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t(swigCPtr);
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
          }
        }

        /// <summary>
        /// Reads and writes go directly to the native field; a set is visible at once to every
        /// wrapper of the same point.
        /// </summary>
        public int Tilt {
          set {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_set(swigCPtr, value);
          } 
          get {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_get(swigCPtr);
          } 
        }

        public int Bearing {
          set {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_set(swigCPtr, value);
          } 
          get {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_get(swigCPtr);
          } 
        }

        public uint Intensity {
          set {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_set(swigCPtr, value);
          } 
          get {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_get(swigCPtr);
          } 
        }

        public uint Range {
          set {
            csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_set(swigCPtr, value);
          } 
          get {
            return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_get(swigCPtr);
          } 
        }

        /// <summary>
        /// Allocates a new native point owned by this wrapper.
        /// </summary>
        public ScanLaserPolarPoint_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t(), true) {
        }
      }
    }
  }
}
