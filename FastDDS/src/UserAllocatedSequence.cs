/*
 * Wraps a native sequence built over storage the caller supplies. The public constructor passes a
 * pointer to an array of item pointers plus the item count, and the resulting native object is
 * owned and deleted on Dispose. The base LoanableCollection receives the upcast pointer, while
 * this class keeps its own handle for the delete call.
 */
namespace FastDDS {

using System;



public class UserAllocatedSequence : LoanableCollection {
  private System.Runtime.InteropServices.HandleRef swigCPtr;

  internal UserAllocatedSequence(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.UserAllocatedSequence_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(UserAllocatedSequence obj) {
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static System.Runtime.InteropServices.HandleRef swigRelease(UserAllocatedSequence obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_UserAllocatedSequence(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// items is passed through getCPtr, so a null items becomes a zero handle; num_items is passed
  /// unchanged as an int.
  /// </summary>
  public UserAllocatedSequence(SWIGTYPE_p_p_void items, int num_items) : this(fastddsPINVOKE.new_UserAllocatedSequence(SWIGTYPE_p_p_void.getCPtr(items), num_items), true) {
  }

}

}
