/*
 * Wraps a native data-writer QoS object behind a handle and exposes each policy as a getter/setter
 * pair that calls into fastddsPINVOKE. An instance either allocates a fresh native object that it
 * owns or adopts an existing pointer with a given ownership flag. Dispose, the finalizer and
 * swigRelease all read that same flag to decide whether the native object is deleted. Getters wrap
 * the returned pointer without taking ownership, while setters pass the argument's handle in and
 * then rethrow any exception the native side left pending. get_writerqos is the one call that
 * hands back an object the caller owns.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class DataWriterQos : global::System.IDisposable {
  /// <summary>
  /// Native pointer paired with this wrapper; HandleRef keeps the wrapper reachable for the
  /// duration of each native call that receives it. After disposal it holds IntPtr.Zero, which
  /// Dispose uses to tell that cleanup already ran.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper is responsible for deleting the native object; it is cleared
  /// before deletion or release so the delete can happen at most once.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Adopts an existing native pointer; pass true only when nothing else will delete it, otherwise
  /// the object would be deleted twice.
  /// </summary>
  internal DataWriterQos(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass this object to native calls; a null argument becomes a zero handle
  /// rather than throwing, so the native side receives a null pointer.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(DataWriterQos obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to the caller: the flag is cleared first so the following Dispose only
  /// zeroes this wrapper's handle without deleting, and the original handle is returned. A wrapper
  /// that does not own its memory throws instead, and null yields a zero handle.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(DataWriterQos obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  /// <summary>
  /// Runs only when Dispose was never called, since Dispose suppresses finalization; it frees the
  /// native object if it is still owned.
  /// </summary>
  ~DataWriterQos() {
    Dispose(false);
  }

  public void Dispose() {
    // Suppressing finalization after cleanup keeps the finalizer from calling Dispose(false) on an
    // already released object.
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock serializes concurrent Dispose calls, and the zero-handle check makes a second call a
  /// no-op. Non-owning wrappers only forget the pointer. The disposing flag does not change what is
  /// done.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataWriterQos(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Allocates a new native QoS object and takes ownership, so this instance must be disposed or
  /// finalized to free it.
  /// </summary>
  public DataWriterQos() : this(fastddsPINVOKE.new_DataWriterQos(), true) {
  }

  /// <summary>
  /// Combines this writer QoS with the given publisher and topic QoS into a new native WriterQos
  /// created as owned, so the caller should dispose it. A null pqos or tqos is passed as a zero
  /// handle.
  /// </summary>
  public WriterQos get_writerqos(PublisherQos pqos, TopicQos tqos) {
    WriterQos ret = new WriterQos(fastddsPINVOKE.DataWriterQos_get_writerqos(swigCPtr, PublisherQos.getCPtr(pqos), TopicQos.getCPtr(tqos)), true);
    // The check runs after the owned wrapper is built, so when a native error is pending that
    // WriterQos is never returned and is left to its finalizer to free.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned wrapper is non-owning, so disposing it never deletes native memory; no pending
  /// native error is checked on this path.
  /// </summary>
  public DurabilityQosPolicy durability() {
    return new DurabilityQosPolicy(fastddsPINVOKE.DataWriterQos_durability__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// Hands the policy's handle to the native setter, then rethrows any exception recorded by the
  /// native side, so a failed set surfaces as a managed exception instead of being lost.
  /// </summary>
  public void durability(DurabilityQosPolicy durability) {
    fastddsPINVOKE.DataWriterQos_durability__SWIG_1(swigCPtr, DurabilityQosPolicy.getCPtr(durability));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DurabilityServiceQosPolicy durability_service() {
    return new DurabilityServiceQosPolicy(fastddsPINVOKE.DataWriterQos_durability_service__SWIG_0(swigCPtr), false);
  }

  public void durability_service(DurabilityServiceQosPolicy durability_service) {
    fastddsPINVOKE.DataWriterQos_durability_service__SWIG_1(swigCPtr, DurabilityServiceQosPolicy.getCPtr(durability_service));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DeadlineQosPolicy deadline() {
    return new DeadlineQosPolicy(fastddsPINVOKE.DataWriterQos_deadline__SWIG_0(swigCPtr), false);
  }

  public void deadline(DeadlineQosPolicy deadline) {
    fastddsPINVOKE.DataWriterQos_deadline__SWIG_1(swigCPtr, DeadlineQosPolicy.getCPtr(deadline));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public LatencyBudgetQosPolicy latency_budget() {
    return new LatencyBudgetQosPolicy(fastddsPINVOKE.DataWriterQos_latency_budget__SWIG_0(swigCPtr), false);
  }

  public void latency_budget(LatencyBudgetQosPolicy latency_budget) {
    fastddsPINVOKE.DataWriterQos_latency_budget__SWIG_1(swigCPtr, LatencyBudgetQosPolicy.getCPtr(latency_budget));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public LivelinessQosPolicy liveliness() {
    return new LivelinessQosPolicy(fastddsPINVOKE.DataWriterQos_liveliness__SWIG_0(swigCPtr), false);
  }

  public void liveliness(LivelinessQosPolicy liveliness) {
    fastddsPINVOKE.DataWriterQos_liveliness__SWIG_1(swigCPtr, LivelinessQosPolicy.getCPtr(liveliness));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each call builds a new wrapper around the returned pointer, so two calls give two distinct
  /// managed objects even when the native pointer is the same.
  /// </summary>
  public ReliabilityQosPolicy reliability() {
    return new ReliabilityQosPolicy(fastddsPINVOKE.DataWriterQos_reliability__SWIG_0(swigCPtr), false);
  }

  public void reliability(ReliabilityQosPolicy reliability) {
    fastddsPINVOKE.DataWriterQos_reliability__SWIG_1(swigCPtr, ReliabilityQosPolicy.getCPtr(reliability));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DestinationOrderQosPolicy destination_order() {
    return new DestinationOrderQosPolicy(fastddsPINVOKE.DataWriterQos_destination_order__SWIG_0(swigCPtr), false);
  }

  public void destination_order(DestinationOrderQosPolicy destination_order) {
    fastddsPINVOKE.DataWriterQos_destination_order__SWIG_1(swigCPtr, DestinationOrderQosPolicy.getCPtr(destination_order));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public HistoryQosPolicy history() {
    return new HistoryQosPolicy(fastddsPINVOKE.DataWriterQos_history__SWIG_0(swigCPtr), false);
  }

  public void history(HistoryQosPolicy history) {
    fastddsPINVOKE.DataWriterQos_history__SWIG_1(swigCPtr, HistoryQosPolicy.getCPtr(history));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ResourceLimitsQosPolicy resource_limits() {
    return new ResourceLimitsQosPolicy(fastddsPINVOKE.DataWriterQos_resource_limits__SWIG_0(swigCPtr), false);
  }

  public void resource_limits(ResourceLimitsQosPolicy resource_limits) {
    fastddsPINVOKE.DataWriterQos_resource_limits__SWIG_1(swigCPtr, ResourceLimitsQosPolicy.getCPtr(resource_limits));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TransportPriorityQosPolicy transport_priority() {
    return new TransportPriorityQosPolicy(fastddsPINVOKE.DataWriterQos_transport_priority__SWIG_0(swigCPtr), false);
  }

  public void transport_priority(TransportPriorityQosPolicy transport_priority) {
    fastddsPINVOKE.DataWriterQos_transport_priority__SWIG_1(swigCPtr, TransportPriorityQosPolicy.getCPtr(transport_priority));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public LifespanQosPolicy lifespan() {
    return new LifespanQosPolicy(fastddsPINVOKE.DataWriterQos_lifespan__SWIG_0(swigCPtr), false);
  }

  public void lifespan(LifespanQosPolicy lifespan) {
    fastddsPINVOKE.DataWriterQos_lifespan__SWIG_1(swigCPtr, LifespanQosPolicy.getCPtr(lifespan));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public UserDataQosPolicy user_data() {
    return new UserDataQosPolicy(fastddsPINVOKE.DataWriterQos_user_data__SWIG_0(swigCPtr), false);
  }

  public void user_data(UserDataQosPolicy user_data) {
    fastddsPINVOKE.DataWriterQos_user_data__SWIG_1(swigCPtr, UserDataQosPolicy.getCPtr(user_data));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public OwnershipQosPolicy ownership() {
    return new OwnershipQosPolicy(fastddsPINVOKE.DataWriterQos_ownership__SWIG_0(swigCPtr), false);
  }

  public void ownership(OwnershipQosPolicy ownership) {
    fastddsPINVOKE.DataWriterQos_ownership__SWIG_1(swigCPtr, OwnershipQosPolicy.getCPtr(ownership));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public OwnershipStrengthQosPolicy ownership_strength() {
    return new OwnershipStrengthQosPolicy(fastddsPINVOKE.DataWriterQos_ownership_strength__SWIG_0(swigCPtr), false);
  }

  public void ownership_strength(OwnershipStrengthQosPolicy ownership_strength) {
    fastddsPINVOKE.DataWriterQos_ownership_strength__SWIG_1(swigCPtr, OwnershipStrengthQosPolicy.getCPtr(ownership_strength));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public WriterDataLifecycleQosPolicy writer_data_lifecycle() {
    return new WriterDataLifecycleQosPolicy(fastddsPINVOKE.DataWriterQos_writer_data_lifecycle__SWIG_0(swigCPtr), false);
  }

  public void writer_data_lifecycle(WriterDataLifecycleQosPolicy writer_data_lifecycle) {
    fastddsPINVOKE.DataWriterQos_writer_data_lifecycle__SWIG_1(swigCPtr, WriterDataLifecycleQosPolicy.getCPtr(writer_data_lifecycle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PublishModeQosPolicy publish_mode() {
    return new PublishModeQosPolicy(fastddsPINVOKE.DataWriterQos_publish_mode__SWIG_0(swigCPtr), false);
  }

  public void publish_mode(PublishModeQosPolicy publish_mode) {
    fastddsPINVOKE.DataWriterQos_publish_mode__SWIG_1(swigCPtr, PublishModeQosPolicy.getCPtr(publish_mode));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DataRepresentationQosPolicy representation() {
    return new DataRepresentationQosPolicy(fastddsPINVOKE.DataWriterQos_representation__SWIG_0(swigCPtr), false);
  }

  public void representation(DataRepresentationQosPolicy representation) {
    fastddsPINVOKE.DataWriterQos_representation__SWIG_2(swigCPtr, DataRepresentationQosPolicy.getCPtr(representation));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PropertyPolicyQos properties() {
    return new PropertyPolicyQos(fastddsPINVOKE.DataWriterQos_properties__SWIG_0(swigCPtr), false);
  }

  public void properties(PropertyPolicyQos properties) {
    fastddsPINVOKE.DataWriterQos_properties__SWIG_1(swigCPtr, PropertyPolicyQos.getCPtr(properties));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// reliable_writer_qos, endpoint and writer_resource_limits follow the same non-owning getter and
  /// checked setter pattern as the standard policies.
  /// </summary>
  public RTPSReliableWriterQos reliable_writer_qos() {
    return new RTPSReliableWriterQos(fastddsPINVOKE.DataWriterQos_reliable_writer_qos__SWIG_0(swigCPtr), false);
  }

  public void reliable_writer_qos(RTPSReliableWriterQos reliable_writer_qos) {
    fastddsPINVOKE.DataWriterQos_reliable_writer_qos__SWIG_1(swigCPtr, RTPSReliableWriterQos.getCPtr(reliable_writer_qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public RTPSEndpointQos endpoint() {
    return new RTPSEndpointQos(fastddsPINVOKE.DataWriterQos_endpoint__SWIG_0(swigCPtr), false);
  }

  public void endpoint(RTPSEndpointQos endpoint) {
    fastddsPINVOKE.DataWriterQos_endpoint__SWIG_1(swigCPtr, RTPSEndpointQos.getCPtr(endpoint));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public WriterResourceLimitsQos writer_resource_limits() {
    return new WriterResourceLimitsQos(fastddsPINVOKE.DataWriterQos_writer_resource_limits__SWIG_0(swigCPtr), false);
  }

  public void writer_resource_limits(WriterResourceLimitsQos writer_resource_limits) {
    fastddsPINVOKE.DataWriterQos_writer_resource_limits__SWIG_1(swigCPtr, WriterResourceLimitsQos.getCPtr(writer_resource_limits));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DataSharingQosPolicy data_sharing() {
    return new DataSharingQosPolicy(fastddsPINVOKE.DataWriterQos_data_sharing__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// A null data_sharing becomes a zero handle through getCPtr; how the native setter reacts shows
  /// up only through the pending-exception check that follows.
  /// </summary>
  public void data_sharing(DataSharingQosPolicy data_sharing) {
    fastddsPINVOKE.DataWriterQos_data_sharing__SWIG_1(swigCPtr, DataSharingQosPolicy.getCPtr(data_sharing));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
