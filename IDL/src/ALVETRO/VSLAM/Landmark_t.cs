/*
 * Wraps a native landmark record whose z value is read and written through a pair of overloads.
 * The public constructor owns the native record, and Dispose or the finalizer deletes it once.
 */
namespace IDL.ALVETRO.VSLAM {

/// <summary>
/// One SLAM landmark as the program's other IDL version names it; of its fields the program uses
/// the height (z).
/// </summary>

public class Landmark_t : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Landmark_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  ~Landmark_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes only while owned, clearing the flag first, then zeroes the handle so later calls find
  /// nothing to free.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_Landmark_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public Landmark_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_Landmark_t__SWIG_0(), true) {
  }

  /// <summary>
  /// Setter overload: writes the value into the native record.
  /// </summary>
  public void z(double _z) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_Landmark_t_z__SWIG_0(swigCPtr, _z);
  }

  public double z() {
    return csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_Landmark_t_z__SWIG_1(swigCPtr);
  }

}

}
