/*
 * Wraps a native discovery configuration record, turning each property get or set into a
 * fastddsPINVOKE call on the handle held in swigCPtr. Unlike the policy wrappers, it stands alone,
 * with its own swigCMemOwn flag and finalizer. The public constructor creates and owns a new
 * native object, while the internal one can wrap an existing pointer without ownership. Enum
 * values cross as int, nested settings objects come back as non-owning wrappers, and the static
 * EDP XML configuration is set or read through a pair of string overloads.
 */
namespace FastDDS {

using global::System;
using global::System.Runtime.InteropServices;

public class DiscoverySettings : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object on dispose. swigRelease clears it to hand
  /// ownership away, and Dispose clears it before deleting, so the delete happens at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal DiscoverySettings(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DiscoverySettings obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(DiscoverySettings obj) {
    if (obj != null) {
      // Only an owning wrapper can hand ownership on; a non-owning one throws instead of returning
      // its pointer.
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
  /// Runs only when Dispose was never called, since Dispose suppresses finalization. It releases
  /// the native object the same way, because Dispose(bool) ignores its argument.
  /// </summary>
  ~DiscoverySettings() {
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
          fastddsPINVOKE.delete_DiscoverySettings(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public DiscoveryProtocol discoveryProtocol {
    set {
      fastddsPINVOKE.DiscoverySettings_discoveryProtocol_set(swigCPtr, (int)value);
    } 
    get {
      DiscoveryProtocol ret = (DiscoveryProtocol)fastddsPINVOKE.DiscoverySettings_discoveryProtocol_get(swigCPtr);
      return ret;
    } 
  }

  public bool use_SIMPLE_EndpointDiscoveryProtocol {
    set {
      fastddsPINVOKE.DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_get(swigCPtr);
      return ret;
    } 
  }

  public bool use_STATIC_EndpointDiscoveryProtocol {
    set {
      fastddsPINVOKE.DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_get(swigCPtr);
      return ret;
    } 
  }

  public Time_t leaseDuration {
    set {
      fastddsPINVOKE.DiscoverySettings_leaseDuration_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_leaseDuration_get(swigCPtr);
      Time_t ret = (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
      return ret;
    } 
  }

  public Time_t leaseDuration_announcementperiod {
    set {
      fastddsPINVOKE.DiscoverySettings_leaseDuration_announcementperiod_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_leaseDuration_announcementperiod_get(swigCPtr);
      Time_t ret = (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
      return ret;
    } 
  }

  public InitialAnnouncementConfig initial_announcements {
    set {
      fastddsPINVOKE.DiscoverySettings_initial_announcements_set(swigCPtr, InitialAnnouncementConfig.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_initial_announcements_get(swigCPtr);
      // The nested object is wrapped with ownership false, unlike wrappers from public
      // constructors, so it is marked as not owning its native memory; a zero native result
      // becomes null.
      InitialAnnouncementConfig ret = (cPtr == IntPtr.Zero) ? null : new InitialAnnouncementConfig(cPtr, false);
      return ret;
    } 
  }

  public SimpleEDPAttributes m_simpleEDP {
    set {
      fastddsPINVOKE.DiscoverySettings_m_simpleEDP_set(swigCPtr, SimpleEDPAttributes.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_m_simpleEDP_get(swigCPtr);
      SimpleEDPAttributes ret = (cPtr == IntPtr.Zero) ? null : new SimpleEDPAttributes(cPtr, false);
      return ret;
    } 
  }

  public PDPFactory m_PDPfactory {
    set {
      fastddsPINVOKE.DiscoverySettings_m_PDPfactory_set(swigCPtr, PDPFactory.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_m_PDPfactory_get(swigCPtr);
      PDPFactory ret = (cPtr == IntPtr.Zero) ? null : new PDPFactory(cPtr, false);
      return ret;
    } 
  }

  public Time_t discoveryServer_client_syncperiod {
    set {
      fastddsPINVOKE.DiscoverySettings_discoveryServer_client_syncperiod_set(swigCPtr, Time_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_discoveryServer_client_syncperiod_get(swigCPtr);
      Time_t ret = (cPtr == IntPtr.Zero) ? null : new Time_t(cPtr, false);
      return ret;
    } 
  }

  public LocatorList m_DiscoveryServers {
    set {
      fastddsPINVOKE.DiscoverySettings_m_DiscoveryServers_set(swigCPtr, LocatorList.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.DiscoverySettings_m_DiscoveryServers_get(swigCPtr);
      LocatorList ret = (cPtr == IntPtr.Zero) ? null : new LocatorList(cPtr, false);
      return ret;
    } 
  }

  public ParticipantFilteringFlags ignoreParticipantFlags {
    set {
      // Any combination of enum bits is passed through as one int, without validation.
      fastddsPINVOKE.DiscoverySettings_ignoreParticipantFlags_set(swigCPtr, (int)value);
    } 
    get {
      ParticipantFilteringFlags ret = (ParticipantFilteringFlags)fastddsPINVOKE.DiscoverySettings_ignoreParticipantFlags_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Creates a fresh native object and passes true, so this wrapper owns it and deletes it on
  /// Dispose or finalization.
  /// </summary>
  public DiscoverySettings() : this(fastddsPINVOKE.new_DiscoverySettings(), true) {
  }

  /// <summary>
  /// Passes the string to the native static_edp_xml_config setter; the overload without arguments
  /// reads the value back through a separate native call.
  /// </summary>
  public void static_edp_xml_config(string str) {
    fastddsPINVOKE.DiscoverySettings_static_edp_xml_config__SWIG_0(swigCPtr, str);
  }

  public string static_edp_xml_config() {
    return fastddsPINVOKE.DiscoverySettings_static_edp_xml_config__SWIG_1(swigCPtr);
  }

}

}
