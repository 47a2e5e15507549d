/*
 * Wraps a native Fls record behind a handle and reads and writes its fields through native calls
 * in csharp_fastdds_idlPINVOKE. Each accessor passes swigCPtr to one native function. Setters that
 * take wrapper objects then rethrow any exception the native side left pending. The handle and
 * swigCMemOwn together decide whether Dispose or the finalizer deletes the native object, and
 * swigRelease hands that duty to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.Sensor {
public class Fls : global::System.IDisposable, global::FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, disposing this wrapper deletes the native object; when false, it only drops its
  /// handle.
  /// </summary>
  protected bool swigCMemOwn;

  internal Fls(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so the native call gets a null pointer instead of the
  /// managed code throwing NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(Fls obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Ownership is cleared before Dispose, so Dispose only zeroes this wrapper's handle without
  /// deleting; the returned handle still points at the live native object. A wrapper that does not
  /// own its memory throws instead.
  /// </summary>
  internal static HandleRef swigRelease(Fls obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~Fls() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock stops an explicit Dispose and the finalizer from running this block at the same
    // time, and the zero-handle check turns later calls into no-ops.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Sensor_Fls(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
      return swigCPtr.Handle;
  } 
  public Fls() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Fls__SWIG_0(), true) {
  }

  /// <summary>
  /// The copy is a new native object owned by this wrapper; a null x passes a zero handle, and any
  /// native error surfaces as the pending exception rethrown below.
  /// </summary>
  public Fls(Fls x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Sensor_Fls__SWIG_1(Fls.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void header(IDL.ALVETRO.Core.Header_t _header) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_header__SWIG_0(swigCPtr, IDL.ALVETRO.Core.Header_t.getCPtr(_header));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public IDL.ALVETRO.Core.Header_t header() {
    // The returned wrapper does not own the pointer, so disposing it frees nothing.
    return new IDL.ALVETRO.Core.Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_header__SWIG_1(swigCPtr), false);
  }

  public void beamBearings_rad(float_vector _beamBearings_rad) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_0(swigCPtr, float_vector.getCPtr(_beamBearings_rad));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_vector beamBearings_rad() {
    return new float_vector(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_2(swigCPtr), false);
  }

  public void beamIntensities(uint8_t_vector _beamIntensities) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_beamIntensities__SWIG_0(swigCPtr, uint8_t_vector.getCPtr(_beamIntensities));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint8_t_vector beamIntensities() {
    return new uint8_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_beamIntensities__SWIG_2(swigCPtr), false);
  }

  /// <summary>
  /// Plain-value setters like this one do not check for a pending exception.
  /// </summary>
  public void nbrOfBeams(uint _nbrOfBeams) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_0(swigCPtr, _nbrOfBeams);
  }

  public uint nbrOfBeams() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_1(swigCPtr);
  }

  public void nbrOfLines(uint _nbrOfLines) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_nbrOfLines__SWIG_0(swigCPtr, _nbrOfLines);
  }

  public uint nbrOfLines() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_nbrOfLines__SWIG_1(swigCPtr);
  }

  public void radiusOfFirstLine_m(float _radiusOfFirstLine_m) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_0(swigCPtr, _radiusOfFirstLine_m);
  }

  public float radiusOfFirstLine_m() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_1(swigCPtr);
  }

  public void radiusOfLastLine_m(float _radiusOfLastLine_m) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_0(swigCPtr, _radiusOfLastLine_m);
  }

  public float radiusOfLastLine_m() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_1(swigCPtr);
  }
}
}
