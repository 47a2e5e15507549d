/*
 * Wraps a native publication builtin topic data object in a managed class. Each property forwards
 * its get or set to a matching native call through fastddsPINVOKE, passing the handle held in
 * swigCPtr. The swigCMemOwn flag records whether this instance must delete the native object;
 * Dispose, the finalizer and swigRelease all check and clear it, so this instance issues the
 * native delete at most once. Structured members come back as new wrapper objects that are not
 * marked as owners, while the enum and unsigned integer members cross as plain values. After
 * Dispose or swigRelease the handle is zero, and later property calls pass that zero handle on.
 */
namespace FastDDS
{

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Implements IDisposable so callers can free the native object at a point they choose instead of
/// waiting for the finalizer.
/// </summary>
public class PublicationBuiltinTopicData : IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable for the length of any native call that receives it, so
  /// the finalizer cannot free the pointer in the middle of that call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this instance is responsible for deleting the native object; the public constructor
  /// sets it, while the getters here build their wrappers with false.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Adopts an existing native pointer, and cMemoryOwn decides whether Dispose deletes it; a zero
  /// cPtr gives an instance whose Dispose does nothing.
  /// </summary>
  internal PublicationBuiltinTopicData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Supplies the handle for native calls, mapping a null wrapper to a zero handle instead of
  /// throwing.
  /// </summary>
  internal static HandleRef getCPtr(PublicationBuiltinTopicData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Passes ownership of the native pointer to the caller. The handle is captured first, then the
  /// flag is cleared so that Dispose skips the native delete and only zeroes this wrapper's handle.
  /// A null argument gives a zero handle; a wrapper that is not the owner throws, because it has no
  /// ownership to give up.
  /// </summary>
  internal static HandleRef swigRelease(PublicationBuiltinTopicData obj) {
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
  /// Runs only if Dispose was never called, because Dispose suppresses finalization; it follows the
  /// same release path with disposing set to false.
  /// </summary>
  ~PublicationBuiltinTopicData() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // Suppressing finalization after the release keeps the finalizer from running this path a
    // second time.
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Locking on the instance stops two Dispose calls, or a Dispose call racing the finalizer, from
  /// both deleting the object. The native delete runs only for a non-zero handle that this instance
  /// owns. The handle is zeroed in either case, so a second call finds zero and does nothing. The
  /// disposing argument is never read.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete, so no later call through this instance
          // can issue the delete again.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PublicationBuiltinTopicData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Allocates a new native object and marks this wrapper as its owner, so disposing the wrapper
  /// deletes that allocation.
  /// </summary>
  public PublicationBuiltinTopicData() : this(fastddsPINVOKE.new_PublicationBuiltinTopicData(), true) {
  }

  /// <summary>
  /// The getter returns null when the native call gives a zero pointer. Otherwise it returns a new
  /// wrapper created with ownership false, so each read gives a separate managed object over the
  /// returned pointer. Every structured property below follows this same pattern.
  /// </summary>
  public BuiltinTopicKey_t key {
    set {
      // The setter sends the native call the handle taken from value through the wrapper type's
      // own getCPtr.
      fastddsPINVOKE.PublicationBuiltinTopicData_key_set(swigCPtr, BuiltinTopicKey_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new BuiltinTopicKey_t(cPtr, false);
    } 
  }

  public BuiltinTopicKey_t participant_key {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_participant_key_set(swigCPtr, BuiltinTopicKey_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_participant_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new BuiltinTopicKey_t(cPtr, false);
    } 
  }

  public fixed_string_255 topic_name {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_topic_name_set(swigCPtr, fixed_string_255.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_topic_name_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new fixed_string_255(cPtr, false);
    } 
  }

  public fixed_string_255 type_name {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_type_name_set(swigCPtr, fixed_string_255.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_type_name_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new fixed_string_255(cPtr, false);
    } 
  }

  /// <summary>
  /// The enum crosses the boundary as its int value, so any int that comes back from native code
  /// casts to TopicKind_t without error, even one that matches no named member.
  /// </summary>
  public TopicKind_t topic_kind {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_topic_kind_set(swigCPtr, (int)value);
    } 
    get {
      return (TopicKind_t)fastddsPINVOKE.PublicationBuiltinTopicData_topic_kind_get(swigCPtr);
    } 
  }

  public DurabilityQosPolicy durability {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_durability_set(swigCPtr, DurabilityQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_durability_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DurabilityQosPolicy(cPtr, false);
    } 
  }

  public DurabilityServiceQosPolicy durability_service {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_durability_service_set(swigCPtr, DurabilityServiceQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_durability_service_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DurabilityServiceQosPolicy(cPtr, false);
    } 
  }

  public DeadlineQosPolicy deadline {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_deadline_set(swigCPtr, DeadlineQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_deadline_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DeadlineQosPolicy(cPtr, false);
    } 
  }

  public LatencyBudgetQosPolicy latency_budget {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_latency_budget_set(swigCPtr, LatencyBudgetQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_latency_budget_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LatencyBudgetQosPolicy(cPtr, false);
    } 
  }

  public LivelinessQosPolicy liveliness {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_liveliness_set(swigCPtr, LivelinessQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_liveliness_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LivelinessQosPolicy(cPtr, false);
    } 
  }

  public ReliabilityQosPolicy reliability {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_reliability_set(swigCPtr, ReliabilityQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_reliability_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ReliabilityQosPolicy(cPtr, false);
    } 
  }

  public LifespanQosPolicy lifespan {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_lifespan_set(swigCPtr, LifespanQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_lifespan_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new LifespanQosPolicy(cPtr, false);
    } 
  }

  public UserDataQosPolicy user_data {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_user_data_set(swigCPtr, UserDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_user_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new UserDataQosPolicy(cPtr, false);
    } 
  }

  public OwnershipQosPolicy ownership {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_ownership_set(swigCPtr, OwnershipQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_ownership_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new OwnershipQosPolicy(cPtr, false);
    } 
  }

  public OwnershipStrengthQosPolicy ownership_strength {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_ownership_strength_set(swigCPtr, OwnershipStrengthQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_ownership_strength_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new OwnershipStrengthQosPolicy(cPtr, false);
    } 
  }

  public DestinationOrderQosPolicy destination_order {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_destination_order_set(swigCPtr, DestinationOrderQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_destination_order_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DestinationOrderQosPolicy(cPtr, false);
    } 
  }

  public PresentationQosPolicy presentation {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_presentation_set(swigCPtr, PresentationQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_presentation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PresentationQosPolicy(cPtr, false);
    } 
  }

  public PartitionQosPolicy partition {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_partition_set(swigCPtr, PartitionQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_partition_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PartitionQosPolicy(cPtr, false);
    } 
  }

  public TopicDataQosPolicy topic_data {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_topic_data_set(swigCPtr, TopicDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_topic_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TopicDataQosPolicy(cPtr, false);
    } 
  }

  public GroupDataQosPolicy group_data {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_group_data_set(swigCPtr, GroupDataQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_group_data_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GroupDataQosPolicy(cPtr, false);
    } 
  }

  public TypeInformationParameter type_information {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_type_information_set(swigCPtr, TypeInformationParameter.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_type_information_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new TypeInformationParameter(cPtr, false);
    } 
  }

  public DataRepresentationQosPolicy representation {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_representation_set(swigCPtr, DataRepresentationQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_representation_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataRepresentationQosPolicy(cPtr, false);
    } 
  }

  public DisablePositiveACKsQosPolicy disable_positive_acks {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_disable_positive_acks_set(swigCPtr, DisablePositiveACKsQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_disable_positive_acks_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DisablePositiveACKsQosPolicy(cPtr, false);
    } 
  }

  public DataSharingQosPolicy data_sharing {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_data_sharing_set(swigCPtr, DataSharingQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_data_sharing_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DataSharingQosPolicy(cPtr, false);
    } 
  }

  /// <summary>
  /// guid, persistence_guid and participant_guid share the GUID_t wrapper type but go through
  /// separate native getter and setter calls.
  /// </summary>
  public GUID_t guid {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_guid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public GUID_t persistence_guid {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_persistence_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_persistence_guid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public GUID_t participant_guid {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_participant_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_participant_guid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public RemoteLocatorList remote_locators {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_remote_locators_set(swigCPtr, RemoteLocatorList.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.PublicationBuiltinTopicData_remote_locators_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new RemoteLocatorList(cPtr, false);
    } 
  }

  /// <summary>
  /// Unsigned values cross the call directly in both directions, with no wrapper object and no null
  /// case.
  /// </summary>
  public uint max_serialized_size {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_max_serialized_size_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.PublicationBuiltinTopicData_max_serialized_size_get(swigCPtr);
    } 
  }

  /// <summary>
  /// Same direct unsigned transfer as max_serialized_size, through its own pair of native calls.
  /// </summary>
  public uint loopback_transformation {
    set {
      fastddsPINVOKE.PublicationBuiltinTopicData_loopback_transformation_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.PublicationBuiltinTopicData_loopback_transformation_get(swigCPtr);
    } 
  }

}

}
