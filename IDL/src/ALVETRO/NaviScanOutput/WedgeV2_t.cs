/*
 * Wraps a native wedge record, holding line and beam counts, first and last line radii and a float
 * data vector, so C# code can build it, edit it and pass it on as RTPS data. A stored native
 * pointer and an ownership flag decide what disposal does. Objects made by the public constructors
 * own their native memory and delete it on Dispose or finalization. Wrappers returned by the field
 * getters own nothing. swigRelease moves ownership out of a wrapper and leaves that wrapper with a
 * zero handle.
 */
namespace IDL.ALVETRO.NaviScanOutput
{

using System;
using System.Runtime.InteropServices;

public class WedgeV2_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Zero after disposal or release. Every accessor forwards this handle unchanged to the native
  /// call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native object. It is cleared before each delete and by
  /// swigRelease.
  /// </summary>
  protected bool swigCMemOwn;

  internal WedgeV2_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WedgeV2_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// A null argument returns a zero handle. A non-owning wrapper throws ApplicationException,
  /// because it has no ownership to give up.
  /// </summary>
  internal static HandleRef swigRelease(WedgeV2_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing the flag first stops the following Dispose from deleting the object whose handle
      // is being returned.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization.
  /// </summary>
  ~WedgeV2_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    // The zero-handle test makes a second Dispose a no-op. A non-owning wrapper just forgets its
    // pointer.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_WedgeV2_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public WedgeV2_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The new object owns its native copy of x. A pending native exception is thrown after
  /// construction.
  /// </summary>
  public WedgeV2_t(WedgeV2_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_1(WedgeV2_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public CommonInstrumentData_t CommonInstrumentData() {
    // The returned wrapper does not own its pointer, so disposing it leaves this record's data
    // untouched.
    CommonInstrumentData_t ret = new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void NumberOfLines(uint _NumberOfLines) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_0(swigCPtr, _NumberOfLines);
  }

  public uint NumberOfLines() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_1(swigCPtr);
    return ret;
  }

  public void NumberOfBeams(uint _NumberOfBeams) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_0(swigCPtr, _NumberOfBeams);
  }

  public uint NumberOfBeams() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_1(swigCPtr);
    return ret;
  }

  public void RadiusOfFirstLine(float _RadiusOfFirstLine) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_0(swigCPtr, _RadiusOfFirstLine);
  }

  public float RadiusOfFirstLine() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_1(swigCPtr);
    return ret;
  }

  public void RadiusOfLastLine(float _RadiusOfLastLine) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_0(swigCPtr, _RadiusOfLastLine);
  }

  public float RadiusOfLastLine() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_1(swigCPtr);
    return ret;
  }

  public void Data(float_vector _Data) {
    // A null vector is passed as a zero handle. Any exception pending from the native side is
    // thrown afterwards.
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_0(swigCPtr, float_vector.getCPtr(_Data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_vector Data() {
    // Non-owning wrapper around the native vector. Dispose on it deletes nothing.
    float_vector ret = new float_vector(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_1(swigCPtr), false);
    return ret;
  }

}

}
