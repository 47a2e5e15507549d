/*
 * Wraps a native position record of three floats (x, y, z) behind a handle so it can be passed as
 * IRTPSData. Each accessor reads or writes one field through the PINVOKE class, and Dispose or the
 * finalizer deletes the native object only when this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;
using FastDDS;
namespace IDL.ALVETRO.Geometry
{
public class Position32f_t : global::System.IDisposable, FastDDS.IRTPSData
{

    /// <summary>
    /// Naming this wrapper in the HandleRef keeps it from being collected while a native call that
    /// uses the handle is still running. After disposal it holds a zero handle.
    /// </summary>
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal Position32f_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(Position32f_t obj) {
      return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Throws if the memory is not owned. Clearing the flag before Dispose makes Dispose zero the
    /// handle without deleting, so the returned handle hands ownership to the caller. Null yields a
    /// zero handle.
    /// </summary>
    internal static HandleRef swigRelease(Position32f_t obj) {
      if (obj != null) {
        if (!obj.swigCMemOwn)
          throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
        HandleRef ptr = obj.swigCPtr;
        obj.swigCMemOwn = false;
        obj.Dispose();
        return ptr;
      } else {
        return new HandleRef(null, global::System.IntPtr.Zero);
      }
    }

    ~Position32f_t() {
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
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Position32f_t(swigCPtr);
          }
          swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
        }
      }
    }
    public IntPtr GetHandle()
    {
        return swigCPtr.Handle;
    }

    public Position32f_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_t__SWIG_0(), true) {
    }

    /// <summary>
    /// Copies x's native object into a new one that this wrapper owns; a null x passes a zero
    /// handle. An exception left pending by the native call is rethrown here.
    /// </summary>
    public Position32f_t(Position32f_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32f_t__SWIG_1(Position32f_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    public void x(float _x) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_x__SWIG_0(swigCPtr, _x);
    }

    public float x() {
      float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_x__SWIG_1(swigCPtr);
      return ret;
    }

    public void y(float _y) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_y__SWIG_0(swigCPtr, _y);
    }

    public float y() {
      float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_y__SWIG_1(swigCPtr);
      return ret;
    }

    public void z(float _z) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_z__SWIG_0(swigCPtr, _z);
    }

    public float z() {
      float ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32f_t_z__SWIG_1(swigCPtr);
      return ret;
    }

}
}
