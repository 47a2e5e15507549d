/*
 * Wraps the native offered-deadline-missed status as a subclass of DeadlineMissedStatus. It keeps
 * its own handle while the base receives the upcast address. Disposal deletes through this type's
 * native destructor first, then runs the base Dispose under the same lock.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class OfferedDeadlineMissedStatus : DeadlineMissedStatus {
  /// <summary>
  /// Handle to the derived native object. The base gets the address returned by
  /// OfferedDeadlineMissedStatus_SWIGUpcast instead.
  /// </summary>
  private HandleRef swigCPtr;

  internal OfferedDeadlineMissedStatus(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.OfferedDeadlineMissedStatus_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OfferedDeadlineMissedStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Requires that this wrapper owns the native object, and returns this class's handle, not the
  /// upcast one.
  /// </summary>
  internal static HandleRef swigRelease(OfferedDeadlineMissedStatus obj) {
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
          // The inherited ownership flag is cleared before the delete here, so it is already false
          // when base.Dispose runs.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_OfferedDeadlineMissedStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public OfferedDeadlineMissedStatus() : this(fastddsPINVOKE.new_OfferedDeadlineMissedStatus(), true) {
  }
}
}
