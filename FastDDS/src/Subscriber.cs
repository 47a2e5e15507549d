/*
 * Wraps a native subscriber handle and forwards each call through fastddsPINVOKE, passing swigCPtr
 * and the native handles of the argument wrappers. Most methods return the native int code
 * unchanged. Calls that can raise an error on the native side check SWIGPendingException right
 * after the call and rethrow it in managed code. Native objects handed back (readers, listener,
 * participant, qos, instance handle) are wrapped with ownership false, so disposing those wrappers
 * never frees them. Dispose zeroes the handle and then passes on to the DomainEntity base.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

/// <summary>
/// Managed view of one native subscriber; every operation needs swigCPtr to still be nonzero, since
/// Dispose replaces it with a zero handle.
/// </summary>
public class Subscriber : DomainEntity {
  /// <summary>
  /// Raw native pointer for this type, kept apart from the upcast pointer that the base class
  /// holds.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by Subscriber_SWIGUpcast, while this class keeps the
  /// unconverted one. cMemoryOwn decides whether Dispose treats the native object as owned by this
  /// wrapper.
  /// </summary>
  internal Subscriber(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.Subscriber_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so native code gets a null pointer rather than managed
  /// code throwing NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(Subscriber obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native object to the caller. It is allowed only when this wrapper owns
  /// it, and a null argument yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(Subscriber obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      // The handle is copied before Dispose runs, because Dispose overwrites swigCPtr with a zero
      // handle.
      HandleRef ptr = obj.swigCPtr;
      // Clearing ownership first makes the Dispose below skip its owned branch and only zero the
      // handle.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock stops two Dispose calls on the same object from acting on the handle at the same
    // time.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        // When this wrapper owns the native object, no native delete is called. Ownership is
        // cleared and MethodAccessException is thrown, so the handle stays set and base.Dispose is
        // not reached on that call. A second Dispose then finds ownership false and completes
        // normally.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
        // A zero handle makes every later Dispose skip this block.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public override int enable() {
    return fastddsPINVOKE.Subscriber_enable(swigCPtr);
  }

  /// <summary>
  /// Wraps the native qos without taking ownership, so disposing the result does not free it. The
  /// overload below copies into a qos supplied by the caller and returns a code instead.
  /// </summary>
  public SubscriberQos get_qos() {
    return new SubscriberQos(fastddsPINVOKE.Subscriber_get_qos__SWIG_0(swigCPtr), false);
  }

  public int get_qos(SubscriberQos qos) {
    // The pending-exception check runs after the native call, so a native error surfaces as a
    // managed exception and ret is dropped.
    int ret = fastddsPINVOKE.Subscriber_get_qos__SWIG_1(swigCPtr, SubscriberQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int set_qos(SubscriberQos qos) {
    // Returns the native code for the qos change; this wrapper keeps no copy of the qos.
    int ret = fastddsPINVOKE.Subscriber_set_qos(swigCPtr, SubscriberQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SubscriberListener get_listener() {
    // A zero pointer means no listener is set and gives null. Otherwise the wrapper is non-owning,
    // so disposing it leaves the native listener alone.
    IntPtr cPtr = fastddsPINVOKE.Subscriber_get_listener(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SubscriberListener(cPtr, false);
  }

  public int set_listener(SubscriberListener listener) {
    // Passing null sends a zero handle through SubscriberListener.getCPtr. Unlike the overload
    // with a mask, this one does not check SWIGPendingException.
    return fastddsPINVOKE.Subscriber_set_listener__SWIG_0(swigCPtr, SubscriberListener.getCPtr(listener));
  }

  public int set_listener(SubscriberListener listener, StatusMask mask) {
    int ret = fastddsPINVOKE.Subscriber_set_listener__SWIG_1(swigCPtr, SubscriberListener.getCPtr(listener), StatusMask.getCPtr(mask));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(TopicDescription topic, DataReaderQos reader_qos, DataReaderListener listener, StatusMask mask, SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t payload_pool) {
    // Each argument wrapper is reduced to its native handle. A zero result becomes null, and any
    // other result becomes a DataReader that does not own its native object.
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_0(swigCPtr, TopicDescription.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t.getCPtr(payload_pool));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    // The check comes after wrapping, so if a native error is pending the new wrapper is discarded
    // and the exception is thrown instead of returned.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Shorter overloads call separate native entry points (__SWIG_1 to __SWIG_3) rather than filling
  /// in managed defaults.
  /// </summary>
  public DataReader create_datareader(TopicDescription topic, DataReaderQos reader_qos, DataReaderListener listener, StatusMask mask) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_1(swigCPtr, TopicDescription.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(TopicDescription topic, DataReaderQos reader_qos, DataReaderListener listener) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_2(swigCPtr, TopicDescription.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(TopicDescription topic, DataReaderQos reader_qos) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_3(swigCPtr, TopicDescription.getCPtr(topic), DataReaderQos.getCPtr(reader_qos));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same flow as create_datareader, but the reader settings come from a named profile string
  /// instead of a DataReaderQos wrapper.
  /// </summary>
  public DataReader create_datareader_with_profile(TopicDescription topic, string profile_name, DataReaderListener listener, StatusMask mask, SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t payload_pool) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader_with_profile__SWIG_0(swigCPtr, TopicDescription.getCPtr(topic), profile_name, DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t.getCPtr(payload_pool));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader_with_profile(TopicDescription topic, string profile_name, DataReaderListener listener, StatusMask mask) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader_with_profile__SWIG_1(swigCPtr, TopicDescription.getCPtr(topic), profile_name, DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Profile overloads step down the same way, each calling its own numbered native entry point.
  /// </summary>
  public DataReader create_datareader_with_profile(TopicDescription topic, string profile_name, DataReaderListener listener) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader_with_profile__SWIG_2(swigCPtr, TopicDescription.getCPtr(topic), profile_name, DataReaderListener.getCPtr(listener));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader_with_profile(TopicDescription topic, string profile_name) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader_with_profile__SWIG_3(swigCPtr, TopicDescription.getCPtr(topic), profile_name);
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int delete_datareader(DataReader reader) {
    // Only the native reader is acted on. The managed DataReader wrapper passed in is not disposed
    // and still holds its old pointer.
    return fastddsPINVOKE.Subscriber_delete_datareader(swigCPtr, DataReader.getCPtr(reader));
  }

  public DataReader lookup_datareader(string topic_name) {
    // A zero pointer (no reader for that topic name) gives null rather than an exception.
    IntPtr cPtr = fastddsPINVOKE.Subscriber_lookup_datareader(swigCPtr, topic_name);
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareaders(DataReaderVector readers) {
    // Results are written into the caller's DataReaderVector through its native handle; the int is
    // the native code.
    int ret = fastddsPINVOKE.Subscriber_get_datareaders__SWIG_0(swigCPtr, DataReaderVector.getCPtr(readers));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareaders(DataReaderVector readers, SampleStateKindVector sample_states, ViewStateKindVector view_states, InstanceStateKindVector instance_states) {
    // The three state vectors are passed to the native side as filters along with the output
    // vector.
    int ret = fastddsPINVOKE.Subscriber_get_datareaders__SWIG_1(swigCPtr, DataReaderVector.getCPtr(readers), SampleStateKindVector.getCPtr(sample_states), ViewStateKindVector.getCPtr(view_states), InstanceStateKindVector.getCPtr(instance_states));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool has_datareaders() {
    // Returns the native bool directly, with no pending-exception check.
    return fastddsPINVOKE.Subscriber_has_datareaders(swigCPtr);
  }

  public int begin_access() {
    // begin_access and end_access each forward straight to the native side; nothing in this
    // wrapper tracks whether calls are paired.
    return fastddsPINVOKE.Subscriber_begin_access(swigCPtr);
  }

  public int end_access() {
    return fastddsPINVOKE.Subscriber_end_access(swigCPtr);
  }

  public int notify_datareaders() {
    return fastddsPINVOKE.Subscriber_notify_datareaders(swigCPtr);
  }

  public int delete_contained_entities() {
    // Acts only on native entities; managed wrappers previously handed out for contained readers
    // are not disposed and keep their old pointers.
    return fastddsPINVOKE.Subscriber_delete_contained_entities(swigCPtr);
  }

  public int set_default_datareader_qos(DataReaderQos qos) {
    int ret = fastddsPINVOKE.Subscriber_set_default_datareader_qos(swigCPtr, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReaderQos get_default_datareader_qos() {
    // Non-owning wrapper over the native default reader qos, unlike the overload below, which
    // copies into a caller-supplied qos.
    return new DataReaderQos(fastddsPINVOKE.Subscriber_get_default_datareader_qos__SWIG_0(swigCPtr), false);
  }

  public int get_default_datareader_qos(DataReaderQos qos) {
    int ret = fastddsPINVOKE.Subscriber_get_default_datareader_qos__SWIG_1(swigCPtr, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_profile(string profile_name, DataReaderQos qos) {
    // Fills qos from the named profile; the overload with topic_name also passes a native string
    // handle.
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_profile__SWIG_0(swigCPtr, profile_name, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_profile(string profile_name, DataReaderQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_profile__SWIG_1(swigCPtr, profile_name, DataReaderQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_xml(string xml, DataReaderQos qos) {
    // The xml text is passed as a string, and qos is filled in place. The overloads below add a
    // topic_name, a profile_name, or both, each through its own native entry point.
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_xml__SWIG_0(swigCPtr, xml, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_xml(string xml, DataReaderQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_xml__SWIG_1(swigCPtr, xml, DataReaderQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_xml(string xml, DataReaderQos qos, string profile_name) {
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_xml__SWIG_2(swigCPtr, xml, DataReaderQos.getCPtr(qos), profile_name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datareader_qos_from_xml(string xml, DataReaderQos qos, SWIGTYPE_p_std__string topic_name, string profile_name) {
    int ret = fastddsPINVOKE.Subscriber_get_datareader_qos_from_xml__SWIG_3(swigCPtr, xml, DataReaderQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), profile_name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_default_datareader_qos_from_xml(string xml, DataReaderQos qos) {
    // Fills qos with default reader settings read from the xml text.
    int ret = fastddsPINVOKE.Subscriber_get_default_datareader_qos_from_xml__SWIG_0(swigCPtr, xml, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_default_datareader_qos_from_xml(string xml, DataReaderQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Subscriber_get_default_datareader_qos_from_xml__SWIG_1(swigCPtr, xml, DataReaderQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Static: no subscriber handle is passed, and only the two qos objects take part.
  /// </summary>
  public static int copy_from_topic_qos(DataReaderQos reader_qos, TopicQos topic_qos) {
    int ret = fastddsPINVOKE.Subscriber_copy_from_topic_qos(DataReaderQos.getCPtr(reader_qos), TopicQos.getCPtr(topic_qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DomainParticipant get_participant() {
    // A zero pointer gives null; otherwise the participant wrapper does not own the native object.
    IntPtr cPtr = fastddsPINVOKE.Subscriber_get_participant(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new DomainParticipant(cPtr, false);
  }

  public InstanceHandle_t get_instance_handle() {
    // Wrapped with ownership false, so the handle belongs to the native side.
    return new InstanceHandle_t(fastddsPINVOKE.Subscriber_get_instance_handle(swigCPtr), false);
  }

  /// <summary>
  /// These overloads take Topic instead of TopicDescription and call native entry points __SWIG_4
  /// to __SWIG_7. A Topic-typed argument selects these at compile time.
  /// </summary>
  public DataReader create_datareader(Topic topic, DataReaderQos reader_qos, DataReaderListener listener, StatusMask mask, SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t payload_pool) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_4(swigCPtr, Topic.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t.getCPtr(payload_pool));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(Topic topic, DataReaderQos reader_qos, DataReaderListener listener, StatusMask mask) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_5(swigCPtr, Topic.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(Topic topic, DataReaderQos reader_qos, DataReaderListener listener) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_6(swigCPtr, Topic.getCPtr(topic), DataReaderQos.getCPtr(reader_qos), DataReaderListener.getCPtr(listener));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataReader create_datareader(Topic topic, DataReaderQos reader_qos) {
    IntPtr cPtr = fastddsPINVOKE.Subscriber_create_datareader__SWIG_7(swigCPtr, Topic.getCPtr(topic), DataReaderQos.getCPtr(reader_qos));
    DataReader ret = (cPtr == IntPtr.Zero) ? null : new DataReader(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
