/*
 * Wraps a native inconsistent-topic status as a BaseStatus subclass, adding only construction and
 * disposal.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class InconsistentTopicStatus : BaseStatus {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the upcast pointer; this class keeps the original pointer for its own delete
  /// call.
  /// </summary>
  internal InconsistentTopicStatus(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.InconsistentTopicStatus_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(InconsistentTopicStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(InconsistentTopicStatus obj) {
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

  /// <summary>
  /// The inherited ownership flag is cleared before the native delete. base.Dispose, called last,
  /// therefore sees it false and only zeroes its own handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_InconsistentTopicStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native status and takes ownership of it.
  /// </summary>
  public InconsistentTopicStatus() : this(fastddsPINVOKE.new_InconsistentTopicStatus(), true) {
  }

}

}
