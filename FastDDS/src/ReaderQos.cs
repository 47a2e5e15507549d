/*
 * Wraps a native reader QoS object for managed callers. Each instance holds a HandleRef to the
 * native object and a flag that says whether this wrapper must delete it. The public constructor
 * asks fastddsPINVOKE for a new native object and owns it, while the internal constructor adopts
 * an existing pointer with whatever ownership the caller states. Every policy property forwards
 * straight to a native getter or setter, so no policy value is cached in managed code. Disposal,
 * explicit or from the finalizer, deletes the native object only while ownership is held and then
 * zeroes the handle.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ReaderQos : IDisposable {
  /// <summary>
  /// Native address of the wrapped object. HandleRef keeps this wrapper reachable for the length of
  /// each P/Invoke call, so the finalizer cannot run in the middle of one. It becomes a zero handle
  /// once disposed.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. It is cleared before the delete, or when
  /// ownership is handed off, so the delete runs at most once.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Adopts an existing native pointer. With false, as the property getters below pass for their
  /// results, Dispose only drops the handle and does not delete.
  /// </summary>
  internal ReaderQos(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Converts a wrapper into the handle that native calls expect. Null maps to a zero handle
  /// instead of throwing.
  /// </summary>
  internal static HandleRef getCPtr(ReaderQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native object to the caller. It throws if this wrapper does not own the
  /// object. Otherwise it clears the flag first, so the following Dispose zeroes the handle without
  /// deleting, and returns the handle captured before that. A null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(ReaderQos obj) {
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
  /// The finalizer runs Dispose(false), so an owning wrapper that was never disposed still releases
  /// its native object when it is collected.
  /// </summary>
  ~ReaderQos() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After an explicit dispose there is nothing left for the finalizer to do, so finalization is
    // skipped.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps concurrent Dispose calls from both passing the checks below. The zero-handle
    // test turns any later call into a no-op.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete, so a repeated call cannot delete twice.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ReaderQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates a fresh native object and owns it.
  /// </summary>
  public ReaderQos() : this(fastddsPINVOKE.new_ReaderQos(), true) {
  }

  /// <summary>
  /// Every policy property has this shape. The getter wraps the pointer returned by the native
  /// getter in a new wrapper constructed with ownership false, and returns null for a zero pointer,
  /// so two reads give two distinct objects. Nothing in that wrapper keeps this ReaderQos
  /// reachable. The setter passes the value's handle to the native setter, sending a zero handle
  /// for null.
  /// </summary>
  public DurabilityQosPolicy m_durability {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_durability_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DurabilityQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_durability_set(swigCPtr, DurabilityQosPolicy.getCPtr(value));
    } 
  }

  public DeadlineQosPolicy m_deadline {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_deadline_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DeadlineQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_deadline_set(swigCPtr, DeadlineQosPolicy.getCPtr(value));
    } 
  }

  public LatencyBudgetQosPolicy m_latencyBudget {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_latencyBudget_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LatencyBudgetQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_latencyBudget_set(swigCPtr, LatencyBudgetQosPolicy.getCPtr(value));
    } 
  }

  public LivelinessQosPolicy m_liveliness {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_liveliness_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LivelinessQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_liveliness_set(swigCPtr, LivelinessQosPolicy.getCPtr(value));
    } 
  }

  public ReliabilityQosPolicy m_reliability {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_reliability_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ReliabilityQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_reliability_set(swigCPtr, ReliabilityQosPolicy.getCPtr(value));
    } 
  }

  public OwnershipQosPolicy m_ownership {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_ownership_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new OwnershipQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_ownership_set(swigCPtr, OwnershipQosPolicy.getCPtr(value));
    } 
  }

  public DestinationOrderQosPolicy m_destinationOrder {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_destinationOrder_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DestinationOrderQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_destinationOrder_set(swigCPtr, DestinationOrderQosPolicy.getCPtr(value));
    } 
  }

  public UserDataQosPolicy m_userData {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_userData_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new UserDataQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_userData_set(swigCPtr, UserDataQosPolicy.getCPtr(value));
    } 
  }

  public TimeBasedFilterQosPolicy m_timeBasedFilter {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_timeBasedFilter_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TimeBasedFilterQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_timeBasedFilter_set(swigCPtr, TimeBasedFilterQosPolicy.getCPtr(value));
    } 
  }

  public PresentationQosPolicy m_presentation {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_presentation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PresentationQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_presentation_set(swigCPtr, PresentationQosPolicy.getCPtr(value));
    } 
  }

  public PartitionQosPolicy m_partition {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_partition_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PartitionQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_partition_set(swigCPtr, PartitionQosPolicy.getCPtr(value));
    } 
  }

  public TopicDataQosPolicy m_topicData {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_topicData_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TopicDataQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_topicData_set(swigCPtr, TopicDataQosPolicy.getCPtr(value));
    } 
  }

  public GroupDataQosPolicy m_groupData {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_groupData_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GroupDataQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_groupData_set(swigCPtr, GroupDataQosPolicy.getCPtr(value));
    } 
  }

  public DurabilityServiceQosPolicy m_durabilityService {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_durabilityService_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DurabilityServiceQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_durabilityService_set(swigCPtr, DurabilityServiceQosPolicy.getCPtr(value));
    } 
  }

  public LifespanQosPolicy m_lifespan {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_lifespan_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LifespanQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_lifespan_set(swigCPtr, LifespanQosPolicy.getCPtr(value));
    } 
  }

  public DataRepresentationQosPolicy representation {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_representation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataRepresentationQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_representation_set(swigCPtr, DataRepresentationQosPolicy.getCPtr(value));
    } 
  }

  public TypeConsistencyEnforcementQosPolicy type_consistency {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_type_consistency_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TypeConsistencyEnforcementQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_type_consistency_set(swigCPtr, TypeConsistencyEnforcementQosPolicy.getCPtr(value));
    } 
  }

  public DisablePositiveACKsQosPolicy m_disablePositiveACKs {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_m_disablePositiveACKs_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DisablePositiveACKsQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_m_disablePositiveACKs_set(swigCPtr, DisablePositiveACKsQosPolicy.getCPtr(value));
    } 
  }

  public DataSharingQosPolicy data_sharing {
    get {
      IntPtr cPtr = fastddsPINVOKE.ReaderQos_data_sharing_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataSharingQosPolicy(cPtr, false);
    } 
    set {
      fastddsPINVOKE.ReaderQos_data_sharing_set(swigCPtr, DataSharingQosPolicy.getCPtr(value));
    } 
  }

  /// <summary>
  /// Passes the other QoS and the first_time flag to native code, with a null readerqos sent as a
  /// zero handle. Any exception that the native side left pending is rethrown here as a managed
  /// exception.
  /// </summary>
  public void setQos(ReaderQos readerqos, bool first_time) {
    fastddsPINVOKE.ReaderQos_setQos(swigCPtr, ReaderQos.getCPtr(readerqos), first_time);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns the native result directly. Unlike setQos, it does not look for a pending native
  /// exception afterwards.
  /// </summary>
  public bool checkQos() {
    return fastddsPINVOKE.ReaderQos_checkQos(swigCPtr);
  }

  /// <summary>
  /// Compares this QoS with qos in native code. A pending native exception is rethrown before the
  /// result is returned.
  /// </summary>
  public bool canQosBeUpdated(ReaderQos qos) {
    bool ret = fastddsPINVOKE.ReaderQos_canQosBeUpdated(swigCPtr, ReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
