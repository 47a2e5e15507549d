/*
 * Wraps a native user-data policy, a generic data policy built from a vector of unsigned char. It
 * adds no members beyond lifetime handling and four ways to create an owned native object:
 * default, with an initial length, copied from another UserDataQosPolicy, or from that vector.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class UserDataQosPolicy : GenericDataQosPolicy {
  private HandleRef swigCPtr;

  internal UserDataQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.UserDataQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(UserDataQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(UserDataQosPolicy obj) {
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
        // The native object is deleted only when owned, and ownership is cleared first so a second
        // Dispose cannot delete it again.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_UserDataQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public UserDataQosPolicy() : this(fastddsPINVOKE.new_UserDataQosPolicy__SWIG_0(), true) {
  }

  /// <summary>
  /// in_length is a ushort, so it ranges from 0 to 65535. This overload and the default one skip
  /// the pending-exception check that the copy and vector overloads perform.
  /// </summary>
  public UserDataQosPolicy(ushort in_length) : this(fastddsPINVOKE.new_UserDataQosPolicy__SWIG_1(in_length), true) {
  }

  public UserDataQosPolicy(UserDataQosPolicy data) : this(fastddsPINVOKE.new_UserDataQosPolicy__SWIG_2(UserDataQosPolicy.getCPtr(data)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public UserDataQosPolicy(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t data) : this(fastddsPINVOKE.new_UserDataQosPolicy__SWIG_3(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t.getCPtr(data)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
