/*
 * Wraps a native object that also serves as an RTPSParticipantAllocationAttributes. The
 * constructor gives the base class an upcast pointer, while this class keeps the original pointer
 * in swigCPtr for its own calls. Dispose frees the object through this class's own delete entry
 * point and then lets the base class dispose.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParticipantResourceLimitsQos : RTPSParticipantAllocationAttributes {
  private HandleRef swigCPtr;

  /// <summary>
  /// swigCMemOwn is inherited from the base class, so one ownership flag governs both pointers.
  /// </summary>
  internal ParticipantResourceLimitsQos(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParticipantResourceLimitsQos_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParticipantResourceLimitsQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParticipantResourceLimitsQos obj) {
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
          // Clearing the flag before base.Dispose runs means the base class sees the memory as not
          // owned.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParticipantResourceLimitsQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ParticipantResourceLimitsQos() : this(fastddsPINVOKE.new_ParticipantResourceLimitsQos(), true) {
  }

}

}
