/*
 * Holds a native reader QoS object and exposes each policy through a getter and setter pair. Each
 * getter wraps the pointer returned by native code with ownership false. Each setter passes its
 * argument's handle, or a zero handle for null, and most then rethrow any exception the native
 * call recorded. get_readerqos is the one call whose result is wrapped as owned. Lifetime handling
 * uses the same ownership flag, repeat-safe Dispose and finalizer fallback as the listener.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class DataReaderQos : global::System.IDisposable {
  /// <summary>
  /// After Dispose this is a zero handle, and every accessor below would pass that zero handle to
  /// native code.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose deletes the native QoS. It is false for wrappers built over pointers
  /// held elsewhere.
  /// </summary>
  protected bool swigCMemOwn;

  internal DataReaderQos(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle instead of throwing.
  /// </summary>
  internal static HandleRef getCPtr(DataReaderQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Requires ownership or throws. It clears the flag so the Dispose call only zeroes the handle,
  /// then returns the original handle to the new owner.
  /// </summary>
  internal static HandleRef swigRelease(DataReaderQos obj) {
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
  /// Fallback for wrappers that were never disposed; both this and Dispose end in Dispose(bool).
  /// </summary>
  ~DataReaderQos() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Under the lock, a nonzero handle is deleted only if owned, then zeroed. Repeat calls are
  /// therefore no-ops, and the native object is deleted at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataReaderQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Allocates a new native QoS that this wrapper owns and deletes on Dispose.
  /// </summary>
  public DataReaderQos() : this(fastddsPINVOKE.new_DataReaderQos(), true) {
  }

  /// <summary>
  /// Passes this QoS and sqos, or a zero handle if sqos is null, to native code. Unlike the getters
  /// below, it wraps the returned pointer as owned, so the caller should dispose the result.
  /// </summary>
  public ReaderQos get_readerqos(SubscriberQos sqos) {
    ReaderQos ret = new ReaderQos(fastddsPINVOKE.DataReaderQos_get_readerqos(swigCPtr, SubscriberQos.getCPtr(sqos)), true);
    // If an exception is pending, it is thrown before ret is returned; the unreachable owned ret
    // is then left to its finalizer.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Created with cMemoryOwn false, so the returned wrapper is not given responsibility for
  /// deleting this pointer.
  /// </summary>
  public DurabilityQosPolicy durability() {
    return new DurabilityQosPolicy(fastddsPINVOKE.DataReaderQos_durability__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// The overload is chosen by argument count. getCPtr turns a null policy into a zero handle, and
  /// the check afterwards surfaces any error that native code recorded.
  /// </summary>
  public void durability(DurabilityQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_durability__SWIG_1(swigCPtr, DurabilityQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DeadlineQosPolicy deadline() {
    return new DeadlineQosPolicy(fastddsPINVOKE.DataReaderQos_deadline__SWIG_0(swigCPtr), false);
  }

  public void deadline(DeadlineQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_deadline__SWIG_1(swigCPtr, DeadlineQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public LatencyBudgetQosPolicy latency_budget() {
    return new LatencyBudgetQosPolicy(fastddsPINVOKE.DataReaderQos_latency_budget__SWIG_0(swigCPtr), false);
  }

  public void latency_budget(LatencyBudgetQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_latency_budget__SWIG_1(swigCPtr, LatencyBudgetQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each call goes to native code and builds a fresh wrapper, so two calls return distinct managed
  /// objects even when they carry the same pointer.
  /// </summary>
  public LivelinessQosPolicy liveliness() {
    return new LivelinessQosPolicy(fastddsPINVOKE.DataReaderQos_liveliness__SWIG_0(swigCPtr), false);
  }

  public void liveliness(LivelinessQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_liveliness__SWIG_1(swigCPtr, LivelinessQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ReliabilityQosPolicy reliability() {
    return new ReliabilityQosPolicy(fastddsPINVOKE.DataReaderQos_reliability__SWIG_0(swigCPtr), false);
  }

  public void reliability(ReliabilityQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_reliability__SWIG_1(swigCPtr, ReliabilityQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DestinationOrderQosPolicy destination_order() {
    return new DestinationOrderQosPolicy(fastddsPINVOKE.DataReaderQos_destination_order__SWIG_0(swigCPtr), false);
  }

  public void destination_order(DestinationOrderQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_destination_order__SWIG_1(swigCPtr, DestinationOrderQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public HistoryQosPolicy history() {
    return new HistoryQosPolicy(fastddsPINVOKE.DataReaderQos_history__SWIG_0(swigCPtr), false);
  }

  public void history(HistoryQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_history__SWIG_1(swigCPtr, HistoryQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ResourceLimitsQosPolicy resource_limits() {
    return new ResourceLimitsQosPolicy(fastddsPINVOKE.DataReaderQos_resource_limits__SWIG_0(swigCPtr), false);
  }

  public void resource_limits(ResourceLimitsQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_resource_limits__SWIG_1(swigCPtr, ResourceLimitsQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public UserDataQosPolicy user_data() {
    return new UserDataQosPolicy(fastddsPINVOKE.DataReaderQos_user_data__SWIG_0(swigCPtr), false);
  }

  public void user_data(UserDataQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_user_data__SWIG_1(swigCPtr, UserDataQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public OwnershipQosPolicy ownership() {
    return new OwnershipQosPolicy(fastddsPINVOKE.DataReaderQos_ownership__SWIG_0(swigCPtr), false);
  }

  public void ownership(OwnershipQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_ownership__SWIG_1(swigCPtr, OwnershipQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeBasedFilterQosPolicy time_based_filter() {
    return new TimeBasedFilterQosPolicy(fastddsPINVOKE.DataReaderQos_time_based_filter__SWIG_0(swigCPtr), false);
  }

  public void time_based_filter(TimeBasedFilterQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_time_based_filter__SWIG_1(swigCPtr, TimeBasedFilterQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ReaderDataLifecycleQosPolicy reader_data_lifecycle() {
    return new ReaderDataLifecycleQosPolicy(fastddsPINVOKE.DataReaderQos_reader_data_lifecycle__SWIG_0(swigCPtr), false);
  }

  public void reader_data_lifecycle(ReaderDataLifecycleQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_reader_data_lifecycle__SWIG_1(swigCPtr, ReaderDataLifecycleQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public LifespanQosPolicy lifespan() {
    return new LifespanQosPolicy(fastddsPINVOKE.DataReaderQos_lifespan__SWIG_0(swigCPtr), false);
  }

  public void lifespan(LifespanQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_lifespan__SWIG_1(swigCPtr, LifespanQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DurabilityServiceQosPolicy durability_service() {
    return new DurabilityServiceQosPolicy(fastddsPINVOKE.DataReaderQos_durability_service__SWIG_0(swigCPtr), false);
  }

  public void durability_service(DurabilityServiceQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_durability_service__SWIG_1(swigCPtr, DurabilityServiceQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same non-owning getter shape as the policies above, although the type name does not end in
  /// QosPolicy.
  /// </summary>
  public RTPSReliableReaderQos reliable_reader_qos() {
    return new RTPSReliableReaderQos(fastddsPINVOKE.DataReaderQos_reliable_reader_qos__SWIG_0(swigCPtr), false);
  }

  public void reliable_reader_qos(RTPSReliableReaderQos new_value) {
    fastddsPINVOKE.DataReaderQos_reliable_reader_qos__SWIG_1(swigCPtr, RTPSReliableReaderQos.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public TypeConsistencyEnforcementQosPolicy type_consistency() {
    return new TypeConsistencyEnforcementQosPolicy(fastddsPINVOKE.DataReaderQos_type_consistency__SWIG_0(swigCPtr), false);
  }

  public void type_consistency(TypeConsistencyEnforcementQosPolicy new_value) {
    fastddsPINVOKE.DataReaderQos_type_consistency__SWIG_1(swigCPtr, TypeConsistencyEnforcementQosPolicy.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DataRepresentationQosPolicy representation() {
    return new DataRepresentationQosPolicy(fastddsPINVOKE.DataReaderQos_representation__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// The parameter shares the method's name; inside the body, representation refers to the
  /// argument.
  /// </summary>
  public void representation(DataRepresentationQosPolicy representation) {
    fastddsPINVOKE.DataReaderQos_representation__SWIG_1(swigCPtr, DataRepresentationQosPolicy.getCPtr(representation));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This pair is the only one carrying a plain value. The bool crosses by value, so there is no
  /// wrapper and no ownership to track.
  /// </summary>
  public bool expects_inline_qos() {
    return fastddsPINVOKE.DataReaderQos_expects_inline_qos__SWIG_0(swigCPtr);
  }

  /// <summary>
  /// Passes the bool by value; this setter has no pending-exception check after the call.
  /// </summary>
  public void expects_inline_qos(bool new_value) {
    fastddsPINVOKE.DataReaderQos_expects_inline_qos__SWIG_1(swigCPtr, new_value);
  }

  /// <summary>
  /// Returns a new non-owning wrapper on every call, like the policy getters.
  /// </summary>
  public PropertyPolicyQos properties() {
    return new PropertyPolicyQos(fastddsPINVOKE.DataReaderQos_properties__SWIG_0(swigCPtr), false);
  }

  public void properties(PropertyPolicyQos new_value) {
    fastddsPINVOKE.DataReaderQos_properties__SWIG_1(swigCPtr, PropertyPolicyQos.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public RTPSEndpointQos endpoint() {
    return new RTPSEndpointQos(fastddsPINVOKE.DataReaderQos_endpoint__SWIG_0(swigCPtr), false);
  }

  public void endpoint(RTPSEndpointQos new_value) {
    fastddsPINVOKE.DataReaderQos_endpoint__SWIG_1(swigCPtr, RTPSEndpointQos.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ReaderResourceLimitsQos reader_resource_limits() {
    return new ReaderResourceLimitsQos(fastddsPINVOKE.DataReaderQos_reader_resource_limits__SWIG_0(swigCPtr), false);
  }

  public void reader_resource_limits(ReaderResourceLimitsQos new_value) {
    fastddsPINVOKE.DataReaderQos_reader_resource_limits__SWIG_1(swigCPtr, ReaderResourceLimitsQos.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public DataSharingQosPolicy data_sharing() {
    return new DataSharingQosPolicy(fastddsPINVOKE.DataReaderQos_data_sharing__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// As in representation, the parameter name matches the method name. It follows the same
  /// null-to-zero-handle and rethrow pattern as the other setters.
  /// </summary>
  public void data_sharing(DataSharingQosPolicy data_sharing) {
    fastddsPINVOKE.DataReaderQos_data_sharing__SWIG_1(swigCPtr, DataSharingQosPolicy.getCPtr(data_sharing));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
