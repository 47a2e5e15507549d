/*
 * Exposes a native DDS publisher to managed code: each method forwards its arguments as raw
 * handles to a P/Invoke entry point and returns the native result code, a flag or a wrapped
 * pointer. Objects handed back, such as data writers, QoS objects, the listener and the
 * participant, are wrapped without ownership, so disposing them never frees native memory. Calls
 * whose native side can raise an error check SWIGPendingException afterwards and rethrow it in
 * managed code. A zero pointer coming back from native code always becomes null rather than an
 * empty wrapper.
 */
namespace FastDDS {
public class Publisher : DomainEntity {
  /// <summary>
  /// Handle passed to every native call in this class; the base constructor receives the upcast
  /// pointer instead.
  /// </summary>
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal Publisher(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.Publisher_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so native code receives a null pointer rather than managed code
  /// throwing.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(Publisher obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership to the caller. Clearing the flag first makes the Dispose below take its
  /// non-owning path, which zeroes the handle and calls base.Dispose, so it neither throws nor
  /// deletes.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(Publisher obj) {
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
  /// A native publisher cannot be destroyed from here. If this wrapper owns one, the flag is
  /// cleared and a MethodAccessException is thrown, so the handle reset and base.Dispose below are
  /// not reached. Non-owning wrappers just zero their handle and defer to the base.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          throw new global::System.MethodAccessException("C++ destructor does not have public access");
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public override int enable() {
    return fastddsPINVOKE.Publisher_enable(swigCPtr);
  }

  /// <summary>
  /// Returns a non-owning view of the native QoS. PublisherQos deletes only what it owns, so
  /// disposing the view leaves the native object untouched.
  /// </summary>
  public PublisherQos get_qos() {
    PublisherQos tmp = new PublisherQos(fastddsPINVOKE.Publisher_get_qos__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  /// <summary>
  /// Fills the caller's QoS object and returns the native result code. A native error pending after
  /// the call is rethrown.
  /// </summary>
  public int get_qos(PublisherQos qos) {
    int ret = fastddsPINVOKE.Publisher_get_qos__SWIG_1(swigCPtr, PublisherQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes the QoS by handle and returns the native result code; pending native errors are
  /// rethrown.
  /// </summary>
  public int set_qos(PublisherQos qos) {
    int ret = fastddsPINVOKE.Publisher_set_qos(swigCPtr, PublisherQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero pointer means no listener is attached and yields null. Otherwise the listener is
  /// wrapped without ownership through the internal constructor, which connects no director
  /// delegates.
  /// </summary>
  public PublisherListener get_listener() {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_get_listener(swigCPtr);
    PublisherListener ret = (cPtr == global::System.IntPtr.Zero) ? null : new PublisherListener(cPtr, false);
    return ret;
  }

  /// <summary>
  /// A null listener is sent as a zero handle through PublisherListener.getCPtr.
  /// </summary>
  public int set_listener(PublisherListener listener) {
    return fastddsPINVOKE.Publisher_set_listener__SWIG_0(swigCPtr, PublisherListener.getCPtr(listener));
  }

  /// <summary>
  /// Same as the one-argument form, but it also passes a status mask and rethrows pending native
  /// errors.
  /// </summary>
  public int set_listener(PublisherListener listener, StatusMask mask) {
    int ret = fastddsPINVOKE.Publisher_set_listener__SWIG_1(swigCPtr, PublisherListener.getCPtr(listener), StatusMask.getCPtr(mask));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Each create overload calls its own native entry point, with the trailing arguments left off in
  /// the shorter forms. A zero pointer yields null, and a writer is wrapped without ownership. The
  /// pending-exception check runs after wrapping, so a native error discards the new wrapper by
  /// throwing.
  /// </summary>
  public DataWriter create_datawriter(Topic topic, DataWriterQos qos, DataWriterListener listener, StatusMask mask, SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t payload_pool) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter__SWIG_0(swigCPtr, Topic.getCPtr(topic), DataWriterQos.getCPtr(qos), DataWriterListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t.getCPtr(payload_pool));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as above, without the payload pool argument.
  /// </summary>
  public DataWriter create_datawriter(Topic topic, DataWriterQos qos, DataWriterListener listener, StatusMask mask) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter__SWIG_1(swigCPtr, Topic.getCPtr(topic), DataWriterQos.getCPtr(qos), DataWriterListener.getCPtr(listener), StatusMask.getCPtr(mask));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataWriter create_datawriter(Topic topic, DataWriterQos qos, DataWriterListener listener) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter__SWIG_2(swigCPtr, Topic.getCPtr(topic), DataWriterQos.getCPtr(qos), DataWriterListener.getCPtr(listener));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataWriter create_datawriter(Topic topic, DataWriterQos qos) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter__SWIG_3(swigCPtr, Topic.getCPtr(topic), DataWriterQos.getCPtr(qos));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same pattern as create_datawriter, but the writer QoS is named by a profile string marshalled
  /// to native code instead of passed as an object.
  /// </summary>
  public DataWriter create_datawriter_with_profile(Topic topic, string profile_name, DataWriterListener listener, StatusMask mask, SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t payload_pool) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter_with_profile__SWIG_0(swigCPtr, Topic.getCPtr(topic), profile_name, DataWriterListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__shared_ptrT_eprosima__fastdds__rtps__IPayloadPool_t.getCPtr(payload_pool));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataWriter create_datawriter_with_profile(Topic topic, string profile_name, DataWriterListener listener, StatusMask mask) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter_with_profile__SWIG_1(swigCPtr, Topic.getCPtr(topic), profile_name, DataWriterListener.getCPtr(listener), StatusMask.getCPtr(mask));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataWriter create_datawriter_with_profile(Topic topic, string profile_name, DataWriterListener listener) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter_with_profile__SWIG_2(swigCPtr, Topic.getCPtr(topic), profile_name, DataWriterListener.getCPtr(listener));
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DataWriter create_datawriter_with_profile(Topic topic, string profile_name) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_create_datawriter_with_profile__SWIG_3(swigCPtr, Topic.getCPtr(topic), profile_name);
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native result code. The managed DataWriter wrapper is not disposed here and still
  /// holds its handle afterwards.
  /// </summary>
  public int delete_datawriter(DataWriter writer) {
    return fastddsPINVOKE.Publisher_delete_datawriter(swigCPtr, DataWriter.getCPtr(writer));
  }

  /// <summary>
  /// Yields null for a zero pointer. Otherwise it builds a new non-owning wrapper on each call, so
  /// two lookups give two distinct managed objects for the same native writer.
  /// </summary>
  public DataWriter lookup_datawriter(string topic_name) {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_lookup_datawriter(swigCPtr, topic_name);
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int suspend_publications() {
    return fastddsPINVOKE.Publisher_suspend_publications(swigCPtr);
  }

  public int resume_publications() {
    return fastddsPINVOKE.Publisher_resume_publications(swigCPtr);
  }

  /// <summary>
  /// Forwarded directly; the returned int is the native result code with no pending-exception
  /// check.
  /// </summary>
  public int begin_coherent_changes() {
    return fastddsPINVOKE.Publisher_begin_coherent_changes(swigCPtr);
  }

  public int end_coherent_changes() {
    return fastddsPINVOKE.Publisher_end_coherent_changes(swigCPtr);
  }

  /// <summary>
  /// The timeout travels by handle; pending native errors are rethrown after the wait returns.
  /// </summary>
  public int wait_for_acknowledgments(Time_t max_wait) {
    int ret = fastddsPINVOKE.Publisher_wait_for_acknowledgments(swigCPtr, Time_t.getCPtr(max_wait));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Wraps the native participant without ownership, a new wrapper per call, or returns null on a
  /// zero pointer.
  /// </summary>
  public DomainParticipant get_participant() {
    global::System.IntPtr cPtr = fastddsPINVOKE.Publisher_get_participant(swigCPtr);
    DomainParticipant ret = (cPtr == global::System.IntPtr.Zero) ? null : new DomainParticipant(cPtr, false);
    return ret;
  }

  public int delete_contained_entities() {
    return fastddsPINVOKE.Publisher_delete_contained_entities(swigCPtr);
  }

  /// <summary>
  /// Passes the QoS by handle; the native result code is returned and pending native errors are
  /// rethrown.
  /// </summary>
  public int set_default_datawriter_qos(DataWriterQos qos) {
    int ret = fastddsPINVOKE.Publisher_set_default_datawriter_qos(swigCPtr, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same non-owning pattern as get_qos().
  /// </summary>
  public DataWriterQos get_default_datawriter_qos() {
    DataWriterQos tmp = new DataWriterQos(fastddsPINVOKE.Publisher_get_default_datawriter_qos__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  public int get_default_datawriter_qos(DataWriterQos qos) {
    int ret = fastddsPINVOKE.Publisher_get_default_datawriter_qos__SWIG_1(swigCPtr, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Static: it uses no publisher handle and works only on the two QoS objects it is given.
  /// </summary>
  public static int copy_from_topic_qos(DataWriterQos writer_qos, TopicQos topic_qos) {
    int ret = fastddsPINVOKE.Publisher_copy_from_topic_qos(DataWriterQos.getCPtr(writer_qos), TopicQos.getCPtr(topic_qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datawriter_qos_from_profile(string profile_name, DataWriterQos qos) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_profile__SWIG_0(swigCPtr, profile_name, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The topic_name parameter is a raw native string pointer, not a managed string, so the native
  /// side can write into it.
  /// </summary>
  public int get_datawriter_qos_from_profile(string profile_name, DataWriterQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_profile__SWIG_1(swigCPtr, profile_name, DataWriterQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The XML overloads differ in whether a native topic-name pointer, a profile name, or both are
  /// supplied. Each one maps to its own native entry point.
  /// </summary>
  public int get_datawriter_qos_from_xml(string xml, DataWriterQos qos) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_xml__SWIG_0(swigCPtr, xml, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datawriter_qos_from_xml(string xml, DataWriterQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_xml__SWIG_1(swigCPtr, xml, DataWriterQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datawriter_qos_from_xml(string xml, DataWriterQos qos, string profile_name) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_xml__SWIG_2(swigCPtr, xml, DataWriterQos.getCPtr(qos), profile_name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_datawriter_qos_from_xml(string xml, DataWriterQos qos, SWIGTYPE_p_std__string topic_name, string profile_name) {
    int ret = fastddsPINVOKE.Publisher_get_datawriter_qos_from_xml__SWIG_3(swigCPtr, xml, DataWriterQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), profile_name);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as the XML overloads above, but for the default data writer QoS.
  /// </summary>
  public int get_default_datawriter_qos_from_xml(string xml, DataWriterQos qos) {
    int ret = fastddsPINVOKE.Publisher_get_default_datawriter_qos_from_xml__SWIG_0(swigCPtr, xml, DataWriterQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int get_default_datawriter_qos_from_xml(string xml, DataWriterQos qos, SWIGTYPE_p_std__string topic_name) {
    int ret = fastddsPINVOKE.Publisher_get_default_datawriter_qos_from_xml__SWIG_1(swigCPtr, xml, DataWriterQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The instance handle is wrapped without ownership, so disposing it never deletes native memory.
  /// </summary>
  public InstanceHandle_t get_instance_handle() {
    InstanceHandle_t tmp = new InstanceHandle_t(fastddsPINVOKE.Publisher_get_instance_handle(swigCPtr), false);
    return tmp; 
  }

  /// <summary>
  /// Fills the given vector natively and returns the native success flag; pending native errors are
  /// rethrown.
  /// </summary>
  public bool get_datawriters(DataWriterVector writers) {
    bool ret = fastddsPINVOKE.Publisher_get_datawriters(swigCPtr, DataWriterVector.getCPtr(writers));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool has_datawriters() {
    return fastddsPINVOKE.Publisher_has_datawriters(swigCPtr);
  }

}
}
