/*
 * Holds a native object with two double values, Northing and Easting. Each has a setter overload
 * taking the value and a getter overload returning it, and both forward swigCPtr to
 * csharp_fastdds_idlPINVOKE. Objects built with the public constructor own the native memory. The
 * internal constructor wraps an existing pointer and takes ownership only when told to. Dispose,
 * the finalizer and swigRelease share swigCMemOwn, so the native delete runs at most once.
 */
namespace IDL.ALVETRO.Geometry {

public class NorthingEasting64f_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// HandleRef keeps this wrapper reachable while any native call that receives swigCPtr is
  /// running.
  /// </summary>
  internal NorthingEasting64f_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(NorthingEasting64f_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns a zero handle for null. For an owning wrapper, ownership moves to the caller and the
  /// wrapper is left holding a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(NorthingEasting64f_t obj) {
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

  ~NorthingEasting64f_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The finalizer calls this with false, but disposing is never read, so both paths do the same
  /// work.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_NorthingEasting64f_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public NorthingEasting64f_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_NorthingEasting64f_t__SWIG_0(), true) {
  }

  public void Northing(double _Northing) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_0(swigCPtr, _Northing);
  }

  public double Northing() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_1(swigCPtr);
    return ret;
  }

  public void Easting(double _Easting) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_0(swigCPtr, _Easting);
  }

  public double Easting() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_1(swigCPtr);
    return ret;
  }

}

}
