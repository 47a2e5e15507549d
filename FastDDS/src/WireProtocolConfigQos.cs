/*
 * Wraps a native WireProtocolConfigQos that also acts as a QosPolicy. The base class holds the
 * upcast pointer and the ownership flag, while this class keeps its own handle for its own native
 * calls. Struct-like properties return wrappers that borrow memory from this object, except
 * default_external_unicast_locators, which returns a wrapper that owns its result. Scalar
 * properties read and write the native fields directly.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class WireProtocolConfigQos : QosPolicy {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by WireProtocolConfigQos_SWIGUpcast, while this class
  /// stores the raw cPtr; both refer to the same native object, and ownership is tracked once, in
  /// the inherited swigCMemOwn.
  /// </summary>
  internal WireProtocolConfigQos(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.WireProtocolConfigQos_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(WireProtocolConfigQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(WireProtocolConfigQos obj) {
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
  /// Deletes through the derived delete call, then clears the shared flag before base.Dispose runs,
  /// so the base cannot delete the same object a second time. The whole sequence runs under one
  /// lock.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_WireProtocolConfigQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public WireProtocolConfigQos() : this(fastddsPINVOKE.new_WireProtocolConfigQos(), true) {
  }

  public override void clear() {
    fastddsPINVOKE.WireProtocolConfigQos_clear(swigCPtr);
  }

  public GuidPrefix_t prefix {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_prefix_set(swigCPtr, GuidPrefix_t.getCPtr(value));
    } 
    get {
      // The wrapper is built with cMemoryOwn false, so disposing it never deletes the prefix
      // stored inside this object; a zero pointer gives null.
      IntPtr cPtr = fastddsPINVOKE.WireProtocolConfigQos_prefix_get(swigCPtr);
      GuidPrefix_t ret = (cPtr == IntPtr.Zero) ? null : new GuidPrefix_t(cPtr, false);
      return ret;
    } 
  }

  public int participant_id {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_participant_id_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.WireProtocolConfigQos_participant_id_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// The setter passes the handle of value; the getter returns a non-owning BuiltinAttributes view,
  /// or null for a zero pointer.
  /// </summary>
  public BuiltinAttributes builtin {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_builtin_set(swigCPtr, BuiltinAttributes.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.WireProtocolConfigQos_builtin_get(swigCPtr);
      BuiltinAttributes ret = (cPtr == IntPtr.Zero) ? null : new BuiltinAttributes(cPtr, false);
      return ret;
    } 
  }

  public PortParameters port {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_port_set(swigCPtr, PortParameters.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.WireProtocolConfigQos_port_get(swigCPtr);
      PortParameters ret = (cPtr == IntPtr.Zero) ? null : new PortParameters(cPtr, false);
      return ret;
    } 
  }

  public LocatorList default_unicast_locator_list {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_default_unicast_locator_list_set(swigCPtr, LocatorList.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.WireProtocolConfigQos_default_unicast_locator_list_get(swigCPtr);
      LocatorList ret = (cPtr == IntPtr.Zero) ? null : new LocatorList(cPtr, false);
      return ret;
    } 
  }

  public LocatorList default_multicast_locator_list {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_default_multicast_locator_list_set(swigCPtr, LocatorList.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.WireProtocolConfigQos_default_multicast_locator_list_get(swigCPtr);
      LocatorList ret = (cPtr == IntPtr.Zero) ? null : new LocatorList(cPtr, false);
      return ret;
    } 
  }

  /// <summary>
  /// Unlike the other object getters, this one wraps the result with ownership set to true, so
  /// disposing it deletes that native object. Both accessors rethrow any pending native exception.
  /// </summary>
  public SWIGTYPE_p_eprosima__fastdds__rtps__ExternalLocators default_external_unicast_locators {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_default_external_unicast_locators_set(swigCPtr, SWIGTYPE_p_eprosima__fastdds__rtps__ExternalLocators.getCPtr(value));
      if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      SWIGTYPE_p_eprosima__fastdds__rtps__ExternalLocators ret = new SWIGTYPE_p_eprosima__fastdds__rtps__ExternalLocators(fastddsPINVOKE.WireProtocolConfigQos_default_external_unicast_locators_get(swigCPtr), true);
      if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public bool ignore_non_matching_locators {
    set {
      fastddsPINVOKE.WireProtocolConfigQos_ignore_non_matching_locators_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.WireProtocolConfigQos_ignore_non_matching_locators_get(swigCPtr);
      return ret;
    } 
  }
}

}
