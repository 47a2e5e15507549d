/*
 * Wraps a native extended domain participant QoS object in a managed class derived from
 * DomainParticipantQos. Construction hands the base an upcast pointer while this class keeps the
 * original, and disposal deletes the native object only when this wrapper owns it.
 */
namespace FastDDS {
    using System;
    using System.Runtime.InteropServices;
    
public class DomainParticipantExtendedQos : DomainParticipantQos {
  private HandleRef swigCPtr;
  
  internal DomainParticipantExtendedQos(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DomainParticipantExtendedQos_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }
  
  internal static HandleRef getCPtr(DomainParticipantExtendedQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  
  internal static HandleRef swigRelease(DomainParticipantExtendedQos obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Ownership is cleared before Dispose so the native object survives and the returned handle
      // passes to the caller.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DomainParticipantExtendedQos(swigCPtr);
        }
        // A zero handle makes any later Dispose call skip this block.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DomainParticipantExtendedQos() : this(fastddsPINVOKE.new_DomainParticipantExtendedQos(), true) {
  }

  public uint domainId() {
    // Queries the native object on every call; nothing is cached.
    return fastddsPINVOKE.DomainParticipantExtendedQos_domainId(swigCPtr);
  }

}

}
