/*
 * Wraps a native pose object with six double values (x, y, z, roll, pitch, yaw) in a disposable
 * managed class. The handle in swigCPtr is the only state: every accessor passes it to its own
 * entry in csharp_fastdds_idlPINVOKE, so values live on the native side and are never cached here.
 * swigCMemOwn decides whether Dispose or the finalizer frees the native object, and swigRelease
 * lets a caller take over that duty.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.NorviNex.EPose {

public class ESixDPose : global::System.IDisposable, FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; false when the memory belongs elsewhere.
  /// </summary>
  protected bool swigCMemOwn;

  internal ESixDPose(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ESixDPose obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller. The flag is cleared first, so the Dispose call below only
  /// zeroes the handle and does not delete, and the caller receives the still-live pointer. A null
  /// argument yields a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ESixDPose obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~ESixDPose() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Acts at most once per handle: after the first pass swigCPtr is zero, so a later Dispose or the
  /// finalizer does nothing. A wrapper that does not own its object only forgets the handle.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_EPose_ESixDPose(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
      return swigCPtr.Handle;
  }

  public ESixDPose() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPose__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies x into a new owned native object. A null x is passed as a zero handle, and any error
  /// the native side reports through the callbacks is rethrown here.
  /// </summary>
  public ESixDPose(ESixDPose x) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_EPose_ESixDPose__SWIG_1(ESixDPose.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void x(double _x) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_x__SWIG_0(swigCPtr, _x);
  }

  public double x() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_x__SWIG_1(swigCPtr);
    return ret;
  }

  public void y(double _y) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_y__SWIG_0(swigCPtr, _y);
  }

  public double y() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_y__SWIG_1(swigCPtr);
    return ret;
  }

  public void z(double _z) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_z__SWIG_0(swigCPtr, _z);
  }

  public double z() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_z__SWIG_1(swigCPtr);
    return ret;
  }

  public void roll(double _roll) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_roll__SWIG_0(swigCPtr, _roll);
  }

  public double roll() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_roll__SWIG_1(swigCPtr);
    return ret;
  }

  public void pitch(double _pitch) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_pitch__SWIG_0(swigCPtr, _pitch);
  }

  public double pitch() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_pitch__SWIG_1(swigCPtr);
    return ret;
  }

  public void yaw(double _yaw) {
    csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_yaw__SWIG_0(swigCPtr, _yaw);
  }

  public double yaw() {
    double ret = csharp_fastdds_idlPINVOKE.NorviNex_EPose_ESixDPose_yaw__SWIG_1(swigCPtr);
    return ret;
  }

}

}
