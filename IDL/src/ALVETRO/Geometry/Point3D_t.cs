/*
 * Owns or views a native three-coordinate point of doubles and exposes x, y and z as setter and
 * getter overloads that call straight through csharp_fastdds_idlPINVOKE.
 * PoseRPY.position(Point3D_t) reads a point's handle through getCPtr. PoseRPY.position() returns a
 * point as a view whose swigCMemOwn is false. The public constructor creates a new native point
 * and marks it owned, so disposing that wrapper deletes the point.
 */
namespace IDL.ALVETRO.Geometry {

public class Point3D_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Point3D_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Point3D_t obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(Point3D_t obj) {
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

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization. It frees an
  /// owned point that the caller forgot to dispose.
  /// </summary>
  ~Point3D_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock stops two Dispose calls on different threads from both passing the zero-handle
    // check and deleting twice.
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Point3D_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public Point3D_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Point3D_t__SWIG_0(), true) {
  }


  /// <summary>
  /// Calling this on a view returned by PoseRPY.position() changes the coordinate inside the parent
  /// message itself.
  /// </summary>
  public void x(double _x) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_x__SWIG_0(swigCPtr, _x);
  }

  public double x() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_x__SWIG_1(swigCPtr);
    return ret;
  }

  public void y(double _y) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_y__SWIG_0(swigCPtr, _y);
  }

  public double y() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_y__SWIG_1(swigCPtr);
    return ret;
  }

  public void z(double _z) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_z__SWIG_0(swigCPtr, _z);
  }

  public double z() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Point3D_t_z__SWIG_1(swigCPtr);
    return ret;
  }

}

}
