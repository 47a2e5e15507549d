/*
 * Holds a native roll, pitch and yaw triple of doubles behind a HandleRef. Each value is an
 * overloaded method pair: the one-argument form writes it and the empty form reads it. Instances
 * are either owners, made by the public constructor, or views returned by PoseRPY.orientation()
 * that point into a parent message. Only owners delete their native memory, in Dispose(bool).
 * swigRelease hands an owner's pointer to other code without deleting it.
 */
namespace IDL.ALVETRO.Geometry {

public class OrientationRPY_t : global::System.IDisposable, global::FastDDS.IRTPSData {
  /// <summary>
  /// The HandleRef names this wrapper as its holder, which keeps the wrapper alive for the length
  /// of each native call that receives the handle.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OrientationRPY_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(OrientationRPY_t obj) {
    // A null wrapper yields a zero handle instead of throwing, so callers can pass null straight
    // through to native code.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(OrientationRPY_t obj) {
    if (obj != null) {
      // Throws for views, because their memory belongs to a parent object and cannot be handed
      // over.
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

  ~OrientationRPY_t() {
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
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_OrientationRPY_t(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public OrientationRPY_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_OrientationRPY_t__SWIG_0(), true) {
  }


  public void roll(double _roll) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_0(swigCPtr, _roll);
  }

  public double roll() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_1(swigCPtr);
    return ret;
  }

  public void pitch(double _pitch) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_0(swigCPtr, _pitch);
  }

  public double pitch() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_1(swigCPtr);
    return ret;
  }

  public void yaw(double _yaw) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_0(swigCPtr, _yaw);
  }

  public double yaw() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_1(swigCPtr);
    return ret;
  }

}

}
