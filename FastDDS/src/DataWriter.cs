/*
 * Exposes a native DDS data writer to managed code. Each method passes the stored native handle,
 * plus the handles of its wrapper arguments, to a matching fastddsPINVOKE function and returns the
 * native integer return code unchanged. Samples and instances are passed through as raw IntPtr
 * values with no managed checks. Most methods that take wrapper arguments check
 * SWIGPendingException immediately after the native call and rethrow it before returning the code.
 * Returned objects are either owning wrappers, which delete their native object on Dispose, or
 * non-owning views; the entity getters return null when the native pointer is zero.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class DataWriter : DomainEntity {
  /// <summary>
  /// This class keeps its own handle, while the base DomainEntity is given the pointer from
  /// DataWriter_SWIGUpcast.
  /// </summary>
  private HandleRef swigCPtr;

  internal DataWriter(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DataWriter_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so absent arguments can still be passed to native calls.
  /// </summary>
  internal static HandleRef getCPtr(DataWriter obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out. It throws if this wrapper does not own the writer; otherwise it
  /// clears the flag before Dispose, so the native writer is not deleted, and returns its pointer
  /// to the new owner.
  /// </summary>
  internal static HandleRef swigRelease(DataWriter obj) {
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
  /// Deletes the native writer only if this wrapper owns it. The lock and the zeroed handle make
  /// repeated or concurrent disposal delete at most once, and the base wrapper is disposed
  /// afterwards.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataWriter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Members carry the implicit values 0, 1 and 2; no method of this class takes or returns this
  /// enum.
  /// </summary>
  public enum LoanInitializationKind {
    NO_LOAN_INITIALIZATION,
    ZERO_LOAN_INITIALIZATION,
    CONSTRUCTED_LOAN_INITIALIZATION
  }

  /// <summary>
  /// Uses the same native entry point as write(IntPtr). The pointer comes from data.GetHandle(), so
  /// a null data throws NullReferenceException before any native call. This overload does not check
  /// for a pending native exception.
  /// </summary>
  public int write(IRTPSData data) {
    return fastddsPINVOKE.DataWriter_write__SWIG_0(swigCPtr, data.GetHandle());
  }

  public override int enable() {
    return fastddsPINVOKE.DataWriter_enable(swigCPtr);
  }

  /// <summary>
  /// Raw-pointer write with no pending-exception check, so the return code is the only failure
  /// signal.
  /// </summary>
  public int write(IntPtr data) {
    return fastddsPINVOKE.DataWriter_write__SWIG_0(swigCPtr, data);
  }

  /// <summary>
  /// params_ is passed by handle, and a null WriteParams becomes a zero handle.
  /// </summary>
  public int write(IntPtr data, WriteParams params_) {
    int ret = fastddsPINVOKE.DataWriter_write__SWIG_1(swigCPtr, data, WriteParams.getCPtr(params_));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int write(IntPtr data, InstanceHandle_t handle) {
    int ret = fastddsPINVOKE.DataWriter_write__SWIG_2(swigCPtr, data, InstanceHandle_t.getCPtr(handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Like write with an instance handle, but the caller also supplies the timestamp, passed by
  /// handle.
  /// </summary>
  public int write_w_timestamp(IntPtr data, InstanceHandle_t handle, Time_t timestamp) {
    int ret = fastddsPINVOKE.DataWriter_write_w_timestamp(swigCPtr, data, InstanceHandle_t.getCPtr(handle), Time_t.getCPtr(timestamp));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The handle is wrapped with ownership, so disposing it frees the native handle object. No
  /// pending exception is checked here.
  /// </summary>
  public InstanceHandle_t register_instance(IntPtr instance) {
    return new InstanceHandle_t(fastddsPINVOKE.DataWriter_register_instance(swigCPtr, instance), true);
  }

  /// <summary>
  /// Like register_instance, but the timestamp argument makes a pending-exception check necessary
  /// before the owning handle is returned.
  /// </summary>
  public InstanceHandle_t register_instance_w_timestamp(IntPtr instance, Time_t timestamp) {
    InstanceHandle_t ret = new InstanceHandle_t(fastddsPINVOKE.DataWriter_register_instance_w_timestamp(swigCPtr, instance, Time_t.getCPtr(timestamp)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int unregister_instance(IntPtr instance, InstanceHandle_t handle) {
    int ret = fastddsPINVOKE.DataWriter_unregister_instance(swigCPtr, instance, InstanceHandle_t.getCPtr(handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int unregister_instance_w_timestamp(IntPtr instance, InstanceHandle_t handle, Time_t timestamp) {
    int ret = fastddsPINVOKE.DataWriter_unregister_instance_w_timestamp(swigCPtr, instance, InstanceHandle_t.getCPtr(handle), Time_t.getCPtr(timestamp));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the caller's key_holder memory for the given handle; the int is the native return code.
  /// </summary>
  public int get_key_value(IntPtr key_holder, InstanceHandle_t handle) {
    int ret = fastddsPINVOKE.DataWriter_get_key_value(swigCPtr, key_holder, InstanceHandle_t.getCPtr(handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a new owning handle wrapper on every call, even for the same instance, so each one
  /// should be disposed.
  /// </summary>
  public InstanceHandle_t lookup_instance(IntPtr instance) {
    return new InstanceHandle_t(fastddsPINVOKE.DataWriter_lookup_instance(swigCPtr, instance), true);
  }

  /// <summary>
  /// The GUID wrapper is created without ownership, so disposing it deletes nothing native.
  /// </summary>
  public GUID_t guid() {
    return new GUID_t(fastddsPINVOKE.DataWriter_guid(swigCPtr), false);
  }

  public InstanceHandle_t get_instance_handle() {
    return new InstanceHandle_t(fastddsPINVOKE.DataWriter_get_instance_handle(swigCPtr), true);
  }

  /// <summary>
  /// Returns an owning TypeSupport, so each call yields a wrapper that the caller should dispose.
  /// </summary>
  public TypeSupport get_type() {
    return new TypeSupport(fastddsPINVOKE.DataWriter_get_type(swigCPtr), true);
  }

  public int wait_for_acknowledgments(Time_t max_wait) {
    int ret = fastddsPINVOKE.DataWriter_wait_for_acknowledgments__SWIG_0(swigCPtr, Time_t.getCPtr(max_wait));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Each status getter writes into the caller-supplied status object rather than returning a new
  /// one; the int reports success or failure.
  /// </summary>
  public int get_offered_deadline_missed_status(DeadlineMissedStatus status) {
    int ret = fastddsPINVOKE.DataWriter_get_offered_deadline_missed_status(swigCPtr, DeadlineMissedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_offered_incompatible_qos_status(IncompatibleQosStatus status) {
    int ret = fastddsPINVOKE.DataWriter_get_offered_incompatible_qos_status(swigCPtr, IncompatibleQosStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_publication_matched_status(PublicationMatchedStatus status) {
    int ret = fastddsPINVOKE.DataWriter_get_publication_matched_status(swigCPtr, PublicationMatchedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int set_qos(DataWriterQos qos) {
    int ret = fastddsPINVOKE.DataWriter_set_qos(swigCPtr, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This form returns a non-owning view of the writer's QoS, while get_qos(DataWriterQos) fills a
  /// caller-owned object and returns a return code.
  /// </summary>
  public DataWriterQos get_qos() {
    return new DataWriterQos(fastddsPINVOKE.DataWriter_get_qos__SWIG_0(swigCPtr), false);
  }

  public int get_qos(DataWriterQos qos) {
    int ret = fastddsPINVOKE.DataWriter_get_qos__SWIG_1(swigCPtr, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero native pointer becomes null; otherwise a new non-owning Topic wrapper is returned, and
  /// disposing it leaves the native topic alone.
  /// </summary>
  public Topic get_topic() {
    IntPtr cPtr = fastddsPINVOKE.DataWriter_get_topic(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
  }

  /// <summary>
  /// Returns a new base-class wrapper around the native listener pointer, not the managed instance
  /// given to set_listener. It is never director-connected, so reference equality with the
  /// registered listener does not hold.
  /// </summary>
  public DataWriterListener get_listener() {
    IntPtr cPtr = fastddsPINVOKE.DataWriter_get_listener(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new DataWriterListener(cPtr, false);
  }

  /// <summary>
  /// Only the listener's native handle is passed, and ownership stays with the managed wrapper. A
  /// null listener becomes a zero handle, and this overload checks no pending exception.
  /// </summary>
  public int set_listener(DataWriterListener listener) {
    return fastddsPINVOKE.DataWriter_set_listener__SWIG_0(swigCPtr, DataWriterListener.getCPtr(listener));
  }

  /// <summary>
  /// Same as the overload above, with an added StatusMask handle and a pending-exception check.
  /// </summary>
  public int set_listener(DataWriterListener listener, StatusMask mask) {
    int ret = fastddsPINVOKE.DataWriter_set_listener__SWIG_1(swigCPtr, DataWriterListener.getCPtr(listener), StatusMask.getCPtr(mask));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int dispose(IntPtr data, InstanceHandle_t handle) {
    int ret = fastddsPINVOKE.DataWriter_dispose(swigCPtr, data, InstanceHandle_t.getCPtr(handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Like dispose, with a caller-supplied timestamp passed by handle.
  /// </summary>
  public int dispose_w_timestamp(IntPtr instance, InstanceHandle_t handle, Time_t timestamp) {
    int ret = fastddsPINVOKE.DataWriter_dispose_w_timestamp(swigCPtr, instance, InstanceHandle_t.getCPtr(handle), Time_t.getCPtr(timestamp));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_liveliness_lost_status(BaseStatus status) {
    int ret = fastddsPINVOKE.DataWriter_get_liveliness_lost_status(swigCPtr, BaseStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Publisher get_publisher() {
    IntPtr cPtr = fastddsPINVOKE.DataWriter_get_publisher(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
  }

  public int assert_liveliness() {
    return fastddsPINVOKE.DataWriter_assert_liveliness(swigCPtr);
  }

  /// <summary>
  /// Fills subscription_data for the given matched subscription handle; the int is the native
  /// return code.
  /// </summary>
  public int get_matched_subscription_data(SubscriptionBuiltinTopicData subscription_data, InstanceHandle_t subscription_handle) {
    int ret = fastddsPINVOKE.DataWriter_get_matched_subscription_data(swigCPtr, SubscriptionBuiltinTopicData.getCPtr(subscription_data), InstanceHandle_t.getCPtr(subscription_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Matched subscription handles are written into the caller's vector.
  /// </summary>
  public int get_matched_subscriptions(InstanceHandleVector subscription_handles) {
    int ret = fastddsPINVOKE.DataWriter_get_matched_subscriptions(swigCPtr, InstanceHandleVector.getCPtr(subscription_handles));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// sample wraps a pointer-to-pointer, which gives the native call a slot to fill with the loaned
  /// sample's address.
  /// </summary>
  public int loan_sample(SWIGTYPE_p_p_void sample) {
    int ret = fastddsPINVOKE.DataWriter_loan_sample(swigCPtr, SWIGTYPE_p_p_void.getCPtr(sample));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_sending_locators(LocatorList locators) {
    int ret = fastddsPINVOKE.DataWriter_get_sending_locators(swigCPtr, LocatorList.getCPtr(locators));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Instance-scoped overload of wait_for_acknowledgments, bounded by max_wait.
  /// </summary>
  public int wait_for_acknowledgments(IntPtr instance, InstanceHandle_t handle, Time_t max_wait) {
    int ret = fastddsPINVOKE.DataWriter_wait_for_acknowledgments__SWIG_1(swigCPtr, instance, InstanceHandle_t.getCPtr(handle), Time_t.getCPtr(max_wait));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_publication_builtin_topic_data(PublicationBuiltinTopicData publication_data) {
    int ret = fastddsPINVOKE.DataWriter_get_publication_builtin_topic_data(swigCPtr, PublicationBuiltinTopicData.getCPtr(publication_data));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// removed wraps a size_t pointer that the native call can fill. There is no pending-exception
  /// check in this overload.
  /// </summary>
  public int clear_history(SWIGTYPE_p_size_t removed) {
    return fastddsPINVOKE.DataWriter_clear_history(swigCPtr, SWIGTYPE_p_size_t.getCPtr(removed));
  }

}

}
