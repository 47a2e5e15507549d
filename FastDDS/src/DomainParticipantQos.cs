/*
 * Wraps a native participant QoS object and exposes its policy groups through getter and setter
 * overloads that share a name and pass handles to native code. Getters return wrappers created
 * without ownership of the native memory they point to. Setters pass the argument's handle and
 * then rethrow any exception native code recorded. The native object is deleted only when this
 * wrapper owns it, through Dispose or the finalizer, and swigRelease lets a caller take that
 * ownership over.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class DomainParticipantQos : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposing this wrapper must delete the native object. It is cleared when ownership
  /// is released or the object is deleted.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing pointer. With cMemoryOwn false, this wrapper never deletes the native
  /// object.
  /// </summary>
  internal DomainParticipantQos(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so a setter given null passes a zero pointer to native code.
  /// </summary>
  internal static HandleRef getCPtr(DomainParticipantQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to the caller. The flag is cleared before Dispose so nothing is deleted,
  /// and the handle is read first because Dispose zeroes it. Throws when this wrapper does not own
  /// the memory.
  /// </summary>
  internal static HandleRef swigRelease(DomainParticipantQos obj) {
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
  /// Finalizer path for an owned object that was never disposed. Dispose(bool) ignores its
  /// argument, so this runs the same steps as an explicit Dispose.
  /// </summary>
  ~DomainParticipantQos() {
    Dispose(false);
  }

  /// <summary>
  /// After explicit disposal, finalization is suppressed so the finalizer does not run
  /// Dispose(bool) a second time.
  /// </summary>
  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Locks the instance, deletes only when owned, and zeroes the handle so repeated calls do
  /// nothing. Ownership is cleared before the delete.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DomainParticipantQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Allocates a new native QoS object owned by this wrapper.
  /// </summary>
  public DomainParticipantQos() : this(fastddsPINVOKE.new_DomainParticipantQos(), true) {
  }

  /// <summary>
  /// Returns a non-owning wrapper around the pointer native code hands back, so disposing the
  /// result deletes nothing. The other getters below follow the same pattern.
  /// </summary>
  public UserDataQosPolicy user_data() {
    return new UserDataQosPolicy(fastddsPINVOKE.DomainParticipantQos_user_data__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// A null value is passed as a zero handle. Any error native code records is rethrown on the next
  /// line as a managed exception.
  /// </summary>
  public void user_data(UserDataQosPolicy value) {
    fastddsPINVOKE.DomainParticipantQos_user_data__SWIG_1(swigCPtr, UserDataQosPolicy.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public EntityFactoryQosPolicy entity_factory() {
    return new EntityFactoryQosPolicy(fastddsPINVOKE.DomainParticipantQos_entity_factory__SWIG_0(swigCPtr), false);
  }

  public void entity_factory(EntityFactoryQosPolicy value) {
    fastddsPINVOKE.DomainParticipantQos_entity_factory__SWIG_1(swigCPtr, EntityFactoryQosPolicy.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ParticipantResourceLimitsQos allocation() {
    return new ParticipantResourceLimitsQos(fastddsPINVOKE.DomainParticipantQos_allocation__SWIG_0(swigCPtr), false);
  }

  public void allocation(ParticipantResourceLimitsQos allocation) {
    fastddsPINVOKE.DomainParticipantQos_allocation__SWIG_1(swigCPtr, ParticipantResourceLimitsQos.getCPtr(allocation));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PropertyPolicyQos properties() {
    return new PropertyPolicyQos(fastddsPINVOKE.DomainParticipantQos_properties__SWIG_0(swigCPtr), false);
  }

  public void properties(PropertyPolicyQos properties) {
    fastddsPINVOKE.DomainParticipantQos_properties__SWIG_1(swigCPtr, PropertyPolicyQos.getCPtr(properties));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public WireProtocolConfigQos wire_protocol() {
    return new WireProtocolConfigQos(fastddsPINVOKE.DomainParticipantQos_wire_protocol__SWIG_0(swigCPtr), false);
  }

  public void wire_protocol(WireProtocolConfigQos wire_protocol) {
    fastddsPINVOKE.DomainParticipantQos_wire_protocol__SWIG_1(swigCPtr, WireProtocolConfigQos.getCPtr(wire_protocol));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TransportConfigQos transport() {
    return new TransportConfigQos(fastddsPINVOKE.DomainParticipantQos_transport__SWIG_0(swigCPtr), false);
  }

  public void transport(TransportConfigQos transport) {
    fastddsPINVOKE.DomainParticipantQos_transport__SWIG_1(swigCPtr, TransportConfigQos.getCPtr(transport));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns the native comparison result for the flow controller settings of this object and qos.
  /// A pending native exception is rethrown before the result is returned.
  /// </summary>
  public bool compare_flow_controllers(DomainParticipantQos qos) {
    bool ret = fastddsPINVOKE.DomainParticipantQos_compare_flow_controllers(swigCPtr, DomainParticipantQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No setter is exposed here, so callers reach the list only through this non-owning wrapper.
  /// </summary>
  public FlowControllerDescriptorList flow_controllers() {
    return new FlowControllerDescriptorList(fastddsPINVOKE.DomainParticipantQos_flow_controllers(swigCPtr), false);
  }

  public ThreadSettings builtin_controllers_sender_thread() {
    return new ThreadSettings(fastddsPINVOKE.DomainParticipantQos_builtin_controllers_sender_thread__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// This overload passes explicit options. The one below passes only the transport choice.
  /// </summary>
  public void setup_transports(SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransports transports, SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransportsOptions options) {
    fastddsPINVOKE.DomainParticipantQos_setup_transports__SWIG_0(swigCPtr, SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransports.getCPtr(transports), SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransportsOptions.getCPtr(options));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void setup_transports(SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransports transports) {
    fastddsPINVOKE.DomainParticipantQos_setup_transports__SWIG_1(swigCPtr, SWIGTYPE_p_eprosima__fastdds__rtps__BuiltinTransports.getCPtr(transports));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void builtin_controllers_sender_thread(ThreadSettings value) {
    fastddsPINVOKE.DomainParticipantQos_builtin_controllers_sender_thread__SWIG_1(swigCPtr, ThreadSettings.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ThreadSettings timed_events_thread() {
    return new ThreadSettings(fastddsPINVOKE.DomainParticipantQos_timed_events_thread__SWIG_0(swigCPtr), false);
  }

  public void timed_events_thread(ThreadSettings value) {
    fastddsPINVOKE.DomainParticipantQos_timed_events_thread__SWIG_1(swigCPtr, ThreadSettings.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ThreadSettings discovery_server_thread() {
    return new ThreadSettings(fastddsPINVOKE.DomainParticipantQos_discovery_server_thread__SWIG_0(swigCPtr), false);
  }

  public void discovery_server_thread(ThreadSettings value) {
    fastddsPINVOKE.DomainParticipantQos_discovery_server_thread__SWIG_1(swigCPtr, ThreadSettings.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ThreadSettings typelookup_service_thread() {
    return new ThreadSettings(fastddsPINVOKE.DomainParticipantQos_typelookup_service_thread__SWIG_0(swigCPtr), false);
  }

  public void typelookup_service_thread(ThreadSettings value) {
    fastddsPINVOKE.DomainParticipantQos_typelookup_service_thread__SWIG_1(swigCPtr, ThreadSettings.getCPtr(value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a managed string, so later calls to name(string) do not change a value already
  /// returned.
  /// </summary>
  public string name() {
    return fastddsPINVOKE.DomainParticipantQos_name__SWIG_0(swigCPtr);
  }

  /// <summary>
  /// Passes the string to native code, and any error recorded there is rethrown here.
  /// </summary>
  public void name(string value) {
    fastddsPINVOKE.DomainParticipantQos_name__SWIG_1(swigCPtr, value);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }
}

}
