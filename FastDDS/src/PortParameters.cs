/*
 * Holds the native settings used to compute transport port numbers: a base, two gains and four
 * offsets. Each property reads and writes its value straight through to the native object.
 * getMulticastPort and getUnicastPort compute ports natively from those settings and the IDs
 * passed in, so changing a property changes the next result. Ownership and disposal follow the
 * same swigCMemOwn pattern as the other wrappers.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class PortParameters : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal PortParameters(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PortParameters obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PortParameters obj) {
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

  ~PortParameters() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PortParameters(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public PortParameters() : this(fastddsPINVOKE.new_PortParameters(), true) {
  }

  /// <summary>
  /// This overloads object.Equals rather than overriding it, so collections and calls typed as
  /// object still use reference equality. A null b becomes a zero handle, and a native error is
  /// thrown after the call.
  /// </summary>
  public bool Equals(PortParameters b) {
    bool ret = fastddsPINVOKE.PortParameters_Equals(swigCPtr, PortParameters.getCPtr(b));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The result comes back as a uint; nothing here limits it to the ushort range of the settings.
  /// </summary>
  public uint getMulticastPort(uint domainId) {
    uint ret = fastddsPINVOKE.PortParameters_getMulticastPort(swigCPtr, domainId);
    return ret;
  }

  /// <summary>
  /// The result depends on the participant ID as well as the domain; both are passed through
  /// unchanged.
  /// </summary>
  public uint getUnicastPort(uint domainId, uint RTPSParticipantID) {
    uint ret = fastddsPINVOKE.PortParameters_getUnicastPort(swigCPtr, domainId, RTPSParticipantID);
    return ret;
  }

  /// <summary>
  /// Each get or set crosses into native code; there is no managed copy to keep in sync.
  /// </summary>
  public ushort portBase {
    set {
      fastddsPINVOKE.PortParameters_portBase_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_portBase_get(swigCPtr);
      return ret;
    } 
  }

  public ushort domainIDGain {
    set {
      fastddsPINVOKE.PortParameters_domainIDGain_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_domainIDGain_get(swigCPtr);
      return ret;
    } 
  }

  public ushort participantIDGain {
    set {
      fastddsPINVOKE.PortParameters_participantIDGain_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_participantIDGain_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// The four offsets are independent fields; how each one is used is decided natively.
  /// </summary>
  public ushort offsetd0 {
    set {
      fastddsPINVOKE.PortParameters_offsetd0_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_offsetd0_get(swigCPtr);
      return ret;
    } 
  }

  public ushort offsetd1 {
    set {
      fastddsPINVOKE.PortParameters_offsetd1_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_offsetd1_get(swigCPtr);
      return ret;
    } 
  }

  public ushort offsetd2 {
    set {
      fastddsPINVOKE.PortParameters_offsetd2_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_offsetd2_get(swigCPtr);
      return ret;
    } 
  }

  public ushort offsetd3 {
    set {
      fastddsPINVOKE.PortParameters_offsetd3_set(swigCPtr, value);
    } 
    get {
      ushort ret = fastddsPINVOKE.PortParameters_offsetd3_get(swigCPtr);
      return ret;
    } 
  }

}

}
