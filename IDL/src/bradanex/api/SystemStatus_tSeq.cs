/*
 * Presents a native sequence of SystemStatus_t samples to C#. The constructors allocate an empty
 * sequence, one built from a max value, or a copy of another sequence, and this wrapper owns each
 * of them. Count reads the native length and At wraps one element. Disposal and ownership transfer
 * follow the same flag-based pattern as the other wrappers, deleting the native sequence only
 * while it is owned.
 */
namespace IDL.bradanex.api {
  using System;
  using System.Runtime.InteropServices;

public class SystemStatus_tSeq : _SystemStatus_tSeq {
  private HandleRef swigCPtr;

  internal SystemStatus_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SystemStatus_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SystemStatus_tSeq obj) {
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

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_SystemStatus_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public SystemStatus_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SystemStatus_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// max is passed unchanged to the native constructor.
  /// </summary>
  public SystemStatus_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SystemStatus_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// A null other becomes a zero handle, and any exception the native copy leaves pending is
  /// rethrown once construction returns.
  /// </summary>
  public SystemStatus_tSeq(SystemStatus_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_SystemStatus_tSeq__SWIG_2(SystemStatus_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element wrapper is created with ownership false, so disposing it never deletes native
  /// memory; i goes straight to the native side with no bounds check here.
  /// </summary>
  public SystemStatus_t At(uint i) {
    SystemStatus_t ret = new SystemStatus_t(csharp_fastdds_idlPINVOKE.bradanex_api_SystemStatus_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
