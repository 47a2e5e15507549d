/*
 * Wraps a native object that holds one string, with the same ownership scheme as the pose wrapper.
 * swigCPtr holds the native handle, swigCMemOwn says whether Dispose or the finalizer deletes it,
 * and swigRelease lets a caller take it over. The text is read and written through
 * csharp_fastdds_idlPINVOKE on each access and is not kept in managed memory.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.NorviNex.ETest {

public class ETestString : global::System.IDisposable, FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ETestString(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ETestString obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ETestString obj) {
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

  ~ETestString() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Clears the owner flag before the native delete, so a second pass cannot free the object twice;
  /// with a zero handle the method does nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_NorviNex_ETest_ETestString(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
      return swigCPtr.Handle;
  }

  public ETestString() : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestString__SWIG_0(), true) {
  }

  /// <summary>
  /// A null x becomes a zero handle before the native copy.
  /// </summary>
  public ETestString(ETestString x) : this(csharp_fastdds_idlPINVOKE.new_NorviNex_ETest_ETestString__SWIG_1(ETestString.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Checks for a pending exception after the call, because native failures arrive through the
  /// registered callbacks rather than as a return value.
  /// </summary>
  public void message(string _message) {
    csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestString_message__SWIG_0(swigCPtr, _message);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public string message() {
    string ret = csharp_fastdds_idlPINVOKE.NorviNex_ETest_ETestString_message__SWIG_1(swigCPtr);
    return ret;
  }

}

}
