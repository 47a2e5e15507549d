/*
 * Same wrapper shape as the float position, but x, y and z are 32-bit ints held in a native
 * object. The ownership flag decides whether disposal deletes that object or only drops the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using FastDDS;
namespace IDL.ALVETRO.Geometry
{
public class Position32i_t : global::System.IDisposable, FastDDS.IRTPSData
{

    private HandleRef swigCPtr;
    /// <summary>
    /// True while this wrapper must delete the native object; false for borrowed pointers or after
    /// release.
    /// </summary>
    protected bool swigCMemOwn;

    internal Position32i_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Gives native calls a handle for obj; a null obj maps to a zero handle rather than throwing.
    /// </summary>
    internal static HandleRef getCPtr(Position32i_t obj) {
      return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(Position32i_t obj) {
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

    ~Position32i_t() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The lock serialises Dispose and the finalizer. The flag is cleared before the delete call
    /// and the handle is zeroed afterwards, so a second call finds a zero handle and does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != global::System.IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_Geometry_Position32i_t(swigCPtr);
          }
          swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
        }
      }
    }
    /// <summary>
    /// Returns IntPtr.Zero once the wrapper has been disposed or released.
    /// </summary>
    public IntPtr GetHandle()
    {
        return swigCPtr.Handle;
    }

    public Position32i_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32i_t__SWIG_0(), true) {
    }

    public Position32i_t(Position32i_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Geometry_Position32i_t__SWIG_1(Position32i_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Each coordinate has a setter and a getter overload. The value lives only in the native
    /// object, with no managed copy.
    /// </summary>
    public void x(int _x) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_x__SWIG_0(swigCPtr, _x);
    }

    public int x() {
      int ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_x__SWIG_1(swigCPtr);
      return ret;
    }

    public void y(int _y) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_y__SWIG_0(swigCPtr, _y);
    }

    public int y() {
      int ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_y__SWIG_1(swigCPtr);
      return ret;
    }

    public void z(int _z) {
      csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_z__SWIG_0(swigCPtr, _z);
    }

    public int z() {
      int ret = csharp_fastdds_idlPINVOKE.ALVETRO_Geometry_Position32i_t_z__SWIG_1(swigCPtr);
      return ret;
    }

}
}
