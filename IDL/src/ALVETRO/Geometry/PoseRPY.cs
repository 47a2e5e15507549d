/*
 * Wraps a native pose message that holds a header, a Point3D_t position and an OrientationRPY_t
 * orientation. The getters return views built with ownership false, so changes made through a view
 * go into this message. The setters pass the argument's handle, taken from getCPtr, into the
 * native setter. The message owns its memory only when it comes from the public constructor, and
 * Dispose(bool) then deletes it once, under a lock, before zeroing the handle.
 */
namespace IDL.ALVETRO.Geometry {

public class PoseRPY : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal PoseRPY(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(PoseRPY obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(PoseRPY obj) {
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

  ~PoseRPY() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_PoseRPY(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  /// <summary>
  /// The true flag makes this wrapper responsible for deleting the message, and deleting it also
  /// ends the life of every view taken from it.
  /// </summary>
  public PoseRPY() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_PoseRPY__SWIG_0(), true) {
  }



  public IDL.ALVETRO.Core.Header_t header() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.ALVETRO.Core.Header_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPY_header__SWIG_1(swigCPtr), false);
  }

  public void position(Point3D_t _position) {
    // getCPtr turns a null argument into a zero handle. It does not change the argument's
    // swigCMemOwn, so the caller still disposes its own Point3D_t.
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPY_position__SWIG_0(swigCPtr, Point3D_t.getCPtr(_position));
  }

  public Point3D_t position() {
    // A non-owning view into this message: usable while the message lives.
    return new Point3D_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPY_position__SWIG_1(swigCPtr), false);
  }

  public void orientation(OrientationRPY_t _orientation) {
    // Takes the same path as position: getCPtr turns null into a zero handle and leaves the
    // argument's ownership flag as it was.
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPY_orientation__SWIG_0(swigCPtr, OrientationRPY_t.getCPtr(_orientation));
  }

  public OrientationRPY_t orientation() {
    // A non-owning view into this message: usable while the message lives.
    return new OrientationRPY_t(csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_PoseRPY_orientation__SWIG_1(swigCPtr), false);
  }

}

}
