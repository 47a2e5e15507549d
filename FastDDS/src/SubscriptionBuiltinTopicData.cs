/*
 * Wraps a native record holding keys, topic and type names, a long set of QoS policies, GUIDs,
 * locators and two scalar fields, each exposed as a property that reads or writes the native field
 * through fastddsPINVOKE. The wrapper holds a HandleRef plus an ownership flag: the public
 * constructor creates and owns a new native object, while the internal constructor can wrap one
 * without owning it. Dispose, the finalizer and swigRelease share one rule: the native object is
 * deleted only while the flag is set, and the flag is cleared first.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SubscriptionBuiltinTopicData : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// Cleared by both swigRelease and Dispose, so the native delete runs at most once per wrapper.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Entry point for wrapping an existing native pointer; passing false leaves deletion to another
  /// owner, which is how the property getters here create the wrappers they return.
  /// </summary>
  internal SubscriptionBuiltinTopicData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper yields a zero handle; the property setters rely on this when they are given
  /// null.
  /// </summary>
  internal static HandleRef getCPtr(SubscriptionBuiltinTopicData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Example: after new SubscriptionBuiltinTopicData(), swigRelease returns its handle, leaves the
  /// object holding a zero handle and deletes nothing; a second call throws because the flag is now
  /// false.
  /// </summary>
  internal static HandleRef swigRelease(SubscriptionBuiltinTopicData obj) {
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
  /// Runs only when Dispose() was never called, because Dispose() suppresses finalization.
  /// </summary>
  ~SubscriptionBuiltinTopicData() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // After this runs, the handle is zero, so any later property access passes a zero handle to
    // the native functions.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete call, so no later path through Dispose can
          // delete the same object again.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_SubscriptionBuiltinTopicData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each read asks native code for the field and wraps the returned pointer in a new non-owning
  /// BuiltinTopicKey_t, or returns null when that pointer is zero.
  /// </summary>
  public BuiltinTopicKey_t key {
    set {
      // A null value is sent as a zero handle, since getCPtr maps null to zero.
      fastddsPINVOKE.SubscriptionBuiltinTopicData_key_set(swigCPtr, BuiltinTopicKey_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new BuiltinTopicKey_t(cPtr, false);
    } 
  }

  /// <summary>
  /// Each read allocates a new wrapper, so two reads of this property are never the same reference
  /// even when they refer to the same native field.
  /// </summary>
  public BuiltinTopicKey_t participant_key {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_participant_key_set(swigCPtr, BuiltinTopicKey_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_participant_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new BuiltinTopicKey_t(cPtr, false);
    } 
  }

  /// <summary>
  /// The fixed_string_255 returned here is flagged as non-owning, so it gives no ownership of the
  /// native text to the caller.
  /// </summary>
  public fixed_string_255 topic_name {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_name_set(swigCPtr, fixed_string_255.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_name_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new fixed_string_255(cPtr, false);
    } 
  }

  public fixed_string_255 type_name {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_type_name_set(swigCPtr, fixed_string_255.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_type_name_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new fixed_string_255(cPtr, false);
    } 
  }

  /// <summary>
  /// Crosses the boundary as an int: the setter casts the enum to int and the getter casts the int
  /// back, so a value with no named TopicKind_t member still comes back as that raw number.
  /// </summary>
  public TopicKind_t topic_kind {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_kind_set(swigCPtr, (int)value);
    } 
    get {
      return (TopicKind_t)fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_kind_get(swigCPtr);
    } 
  }

  public DurabilityQosPolicy durability {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_durability_set(swigCPtr, DurabilityQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_durability_get(swigCPtr);
      // Checking for a zero pointer means callers get null instead of a wrapper around address
      // zero.
      return (cPtr == IntPtr.Zero) ? null : new DurabilityQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// Every get makes one native call and one managed allocation, so a value read repeatedly in a
  /// loop is cheaper when kept in a local.
  /// </summary>
  public DeadlineQosPolicy deadline {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_deadline_set(swigCPtr, DeadlineQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_deadline_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DeadlineQosPolicy(cPtr, false);
    } 
  }

  public LatencyBudgetQosPolicy latency_budget {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_latency_budget_set(swigCPtr, LatencyBudgetQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_latency_budget_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LatencyBudgetQosPolicy(cPtr, false);
    } 
  }

  public LifespanQosPolicy lifespan {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_lifespan_set(swigCPtr, LifespanQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_lifespan_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LifespanQosPolicy(cPtr, false);
    } 
  }

  public LivelinessQosPolicy liveliness {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_liveliness_set(swigCPtr, LivelinessQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_liveliness_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LivelinessQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// The setter passes the policy wrapper's handle to native code; it does not keep a reference to
  /// the managed value.
  /// </summary>
  public ReliabilityQosPolicy reliability {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_reliability_set(swigCPtr, ReliabilityQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_reliability_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ReliabilityQosPolicy(cPtr, false);
    } 
  }

  public OwnershipQosPolicy ownership {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_ownership_set(swigCPtr, OwnershipQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_ownership_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new OwnershipQosPolicy(cPtr, false);
    } 
  }

  public DestinationOrderQosPolicy destination_order {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_destination_order_set(swigCPtr, DestinationOrderQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_destination_order_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DestinationOrderQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// Like the other QoS properties, a read returns a wrapper built with ownership false, and a null
  /// assignment sends a zero handle.
  /// </summary>
  public UserDataQosPolicy user_data {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_user_data_set(swigCPtr, UserDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_user_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new UserDataQosPolicy(cPtr, false);
    } 
  }

  public TimeBasedFilterQosPolicy time_based_filter {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_time_based_filter_set(swigCPtr, TimeBasedFilterQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_time_based_filter_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TimeBasedFilterQosPolicy(cPtr, false);
    } 
  }

  public PresentationQosPolicy presentation {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_presentation_set(swigCPtr, PresentationQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_presentation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PresentationQosPolicy(cPtr, false);
    } 
  }

  public PartitionQosPolicy partition {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_partition_set(swigCPtr, PartitionQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_partition_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PartitionQosPolicy(cPtr, false);
    } 
  }

  public TopicDataQosPolicy topic_data {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_data_set(swigCPtr, TopicDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_topic_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TopicDataQosPolicy(cPtr, false);
    } 
  }

  public GroupDataQosPolicy group_data {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_group_data_set(swigCPtr, GroupDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_group_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GroupDataQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// TypeInformationParameter uses the same non-owning wrap and zero-pointer check as the QoS
  /// policies above.
  /// </summary>
  public TypeInformationParameter type_information {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_type_information_set(swigCPtr, TypeInformationParameter.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_type_information_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TypeInformationParameter(cPtr, false);
    } 
  }

  public DataRepresentationQosPolicy representation {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_representation_set(swigCPtr, DataRepresentationQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_representation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataRepresentationQosPolicy(cPtr, false);
    } 
  }

  public TypeConsistencyEnforcementQosPolicy type_consistency {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_type_consistency_set(swigCPtr, TypeConsistencyEnforcementQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_type_consistency_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TypeConsistencyEnforcementQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// Read and write go through separate native functions, the _get and _set pair for
  /// content_filter, so the getter and setter never share state on the managed side.
  /// </summary>
  public ContentFilterProperty content_filter {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_content_filter_set(swigCPtr, ContentFilterProperty.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_content_filter_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ContentFilterProperty(cPtr, false);
    } 
  }

  public DisablePositiveACKsQosPolicy disable_positive_acks {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_disable_positive_acks_set(swigCPtr, DisablePositiveACKsQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_disable_positive_acks_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DisablePositiveACKsQosPolicy(cPtr, false);
    } 
  }

  public DataSharingQosPolicy data_sharing {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_data_sharing_set(swigCPtr, DataSharingQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_data_sharing_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataSharingQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// guid and participant_guid are separate native fields with their own get and set calls, each
  /// returning its own GUID_t wrapper.
  /// </summary>
  public GUID_t guid {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_guid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public GUID_t participant_guid {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_participant_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_participant_guid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  /// <summary>
  /// The setter hands RemoteLocatorList's handle to native code; assigning null sends a zero
  /// handle.
  /// </summary>
  public RemoteLocatorList remote_locators {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_remote_locators_set(swigCPtr, RemoteLocatorList.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.SubscriptionBuiltinTopicData_remote_locators_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new RemoteLocatorList(cPtr, false);
    } 
  }

  /// <summary>
  /// A plain uint passed by value in both directions, with no wrapper and no null check.
  /// </summary>
  public uint loopback_transformation {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_loopback_transformation_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.SubscriptionBuiltinTopicData_loopback_transformation_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Passed by value as a bool, so unlike the object-typed properties the getter never returns
  /// null.
  /// </summary>
  public bool expects_inline_qos {
    set {
      fastddsPINVOKE.SubscriptionBuiltinTopicData_expects_inline_qos_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.SubscriptionBuiltinTopicData_expects_inline_qos_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Creates a fresh native object and passes true, so this wrapper deletes it on Dispose or
  /// finalization unless swigRelease runs first.
  /// </summary>
  public SubscriptionBuiltinTopicData() : this(fastddsPINVOKE.new_SubscriptionBuiltinTopicData(), true) {
  }

}

}
