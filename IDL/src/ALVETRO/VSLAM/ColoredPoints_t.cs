/*
 * Lets C# code create, copy, read and write a native point record holding a double vector, a byte
 * vector and an int, and pass it to FastDDS through IRTPSData. Each accessor hands the native
 * pointer in swigCPtr to a csharp_fastdds_idlPINVOKE entry point. swigCMemOwn decides whether
 * Dispose or the finalizer deletes that native object. After calls that take a wrapper argument, a
 * pending native exception is rethrown as a managed one.
 */
namespace IDL.ALVETRO.VSLAM {

using System;
using System.Runtime.InteropServices;
using FastDDS;

public class ColoredPoints_t : IDisposable, IRTPSData {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// Dispose deletes the native object only when cMemoryOwn is true. The HandleRef also keeps this
  /// wrapper reachable while a native call is using it.
  /// </summary>
  internal ColoredPoints_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ColoredPoints_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object to the caller. The flag is cleared before Dispose, so Dispose only
  /// zeroes the handle and deletes nothing, and the old handle is returned. A null argument yields
  /// a zero handle, and a wrapper that does not own its object throws.
  /// </summary>
  internal static HandleRef swigRelease(ColoredPoints_t obj) {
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

  ~ColoredPoints_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Zeroing the handle makes later calls do nothing, including the finalizer after Dispose. The
  /// disposing flag is never read, so both paths free the object the same way.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_ColoredPoints_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public IntPtr GetHandle() { return swigCPtr.Handle; }
  public ColoredPoints_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_0(), true) {
  }

  public ColoredPoints_t(ColoredPoints_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_1(ColoredPoints_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void points_xyz(double_vector _points_xyz) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_0(swigCPtr, double_vector.getCPtr(_points_xyz));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The wrapper is built with ownership false, so disposing it never deletes the native vector it
  /// points to.
  /// </summary>
  public double_vector points_xyz() {
    return new double_vector(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_2(swigCPtr), false);
  }

  public void colors_rgb(uint8_t_vector _colors_rgb) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_0(swigCPtr, uint8_t_vector.getCPtr(_colors_rgb));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint8_t_vector colors_rgb() {
    return new uint8_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_2(swigCPtr), false);
  }

  public void num_points(int _num_points) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_0(swigCPtr, _num_points);
  }

  public int num_points() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_1(swigCPtr);
  }

}

}
