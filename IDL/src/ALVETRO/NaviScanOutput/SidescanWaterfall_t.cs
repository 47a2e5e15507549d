/*
 * Wraps a native sidescan waterfall record in a managed class, so C# code can create it, read and
 * write its fields, and pass it on as RTPS data. Each instance holds a native pointer and an
 * ownership flag. The constructors create a native object and own it. getCPtr lends the pointer to
 * other wrappers, and swigRelease hands it over and gives up ownership. Each field has a setter
 * overload and a getter overload that forward the stored pointer to a native function.
 */
namespace IDL.ALVETRO.NaviScanOutput
{

using System;
using System.Runtime.InteropServices;

public class SidescanWaterfall_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// Native object address. Dispose replaces it with a zero handle, and later Dispose calls test
  /// for that zero and do nothing.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, disposal deletes the native object. The getters below build their wrappers with
  /// false, so those wrappers never delete anything.
  /// </summary>
  protected bool swigCMemOwn;

  internal SidescanWaterfall_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null argument yields a zero handle, so native calls receive a null pointer rather than a
  /// managed NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(SidescanWaterfall_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SidescanWaterfall_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // The flag is cleared before Dispose, so Dispose only drops the handle without deleting, and
      // the returned pointer still addresses a live object. A wrapper that never owned its memory
      // throws instead.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~SidescanWaterfall_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    // The lock makes overlapping Dispose calls run one at a time. The flag is cleared before the
    // delete call, so a repeat cannot delete the same object twice.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_SidescanWaterfall_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns zero once the wrapper has been disposed or released.
  /// </summary>
  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public SidescanWaterfall_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_0(), true) {
  }

  /// <summary>
  /// A null x passes a zero handle to the native copy. If the native call left a pending exception,
  /// it is retrieved and thrown here.
  /// </summary>
  public SidescanWaterfall_t(SidescanWaterfall_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_1(SidescanWaterfall_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public CommonInstrumentData_t CommonInstrumentData() {
    // The wrapper is created with ownership false, so disposing it never deletes the native data
    // it points at.
    CommonInstrumentData_t ret = new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Scalar setters like this one make no pending-exception check, unlike the struct and vector
  /// setters.
  /// </summary>
  public void SampleInterval(float _SampleInterval) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_0(swigCPtr, _SampleInterval);
  }

  public float SampleInterval() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_1(swigCPtr);
    return ret;
  }

  public void SoundVelocity(float _SoundVelocity) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_0(swigCPtr, _SoundVelocity);
  }

  public float SoundVelocity() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_1(swigCPtr);
    return ret;
  }

  public void FishGyro(float _FishGyro) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_0(swigCPtr, _FishGyro);
  }

  public float FishGyro() {
    float ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_1(swigCPtr);
    return ret;
  }

  public void Channel(uint _Channel) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_0(swigCPtr, _Channel);
  }

  public uint Channel() {
    uint ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_1(swigCPtr);
    return ret;
  }

  public void Data(float_vector _Data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_0(swigCPtr, float_vector.getCPtr(_Data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public float_vector Data() {
    // Like the CommonInstrumentData getter, this returns a non-owning wrapper around the native
    // vector.
    float_vector ret = new float_vector(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_1(swigCPtr), false);
    return ret;
  }

}

}
