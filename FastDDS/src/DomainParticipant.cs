/*
 * Wraps a native domain participant for C# callers. Each call is forwarded through fastddsPINVOKE
 * with swigCPtr as the target, and wrapper arguments are turned into raw handles by their getCPtr
 * helpers. Through it a caller creates and deletes publishers, subscribers, topics and filtered
 * topics, reads QoS from defaults, named profiles or XML text, registers data types and content
 * filter factories, and queries discovery data. Entity-returning methods wrap a non-zero native
 * pointer in a non-owning wrapper and give null for a zero pointer. Ownership is tracked by the
 * inherited swigCMemOwn flag, which swigRelease and Dispose both consult.
 */
namespace FastDDS
{
	using global::System;
	using global::System.Runtime.InteropServices;

	/// <summary>
	/// Keeps two views of one native object. The Entity base receives the pointer converted by
	/// DomainParticipant_SWIGUpcast, and swigCPtr keeps the unconverted pointer for the
	/// participant-specific calls below.
	/// </summary>
	public class DomainParticipant : Entity {
	  /// <summary>
	  /// Native participant pointer paired with this wrapper. As a HandleRef it keeps the wrapper
	  /// reachable during each native call it is passed to. Dispose and swigRelease replace it with
	  /// a zero handle.
	  /// </summary>
	  private HandleRef swigCPtr;

	  /// <summary>
	  /// The base constructor runs first with the upcast pointer and the ownership flag. Only after
	  /// that is swigCPtr set to the original pointer, so the two may differ if the upcast adjusts
	  /// the address.
	  /// </summary>
	  internal DomainParticipant(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DomainParticipant_SWIGUpcast(cPtr), cMemoryOwn) {
	    swigCPtr = new HandleRef(this, cPtr);
	  }

	  /// <summary>
	  /// A null wrapper maps to a zero handle, so a null argument reaches native code as a null
	  /// pointer instead of raising NullReferenceException here.
	  /// </summary>
	  internal static HandleRef getCPtr(DomainParticipant obj) {
		return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
	  }

	  /// <summary>
	  /// Hands ownership of the native object to the caller. The flag is cleared before Dispose, so
	  /// Dispose takes the non-owning path and only zeroes swigCPtr. The pointer captured
	  /// beforehand is returned, so the caller receives the live native handle while this wrapper
	  /// becomes empty. A null wrapper yields a zero handle.
	  /// </summary>
	  internal static HandleRef swigRelease(DomainParticipant obj) {
		if (obj != null) {
		  // Only an owning wrapper can pass ownership on. For a non-owning wrapper,
		  // ApplicationException is thrown and the object is left unchanged.
		  if (!obj.swigCMemOwn)
			throw new ApplicationException("Cannot release ownership as memory is not owned");
		  // Captured here because the Dispose call two lines later overwrites swigCPtr with a zero
		  // handle.
		  HandleRef ptr = obj.swigCPtr;
		  obj.swigCMemOwn = false;
		  obj.Dispose();
		  return ptr;
		} else {
		  return new HandleRef(null, IntPtr.Zero);
		}
	  }

	  /// <summary>
	  /// Runs under a lock on the wrapper so that two Dispose calls cannot act on the same handle
	  /// at once. A zero handle means the wrapper was already disposed or released; in that case
	  /// only base.Dispose runs.
	  /// </summary>
	  protected override void Dispose(bool disposing) {
		lock(this) {
		  if (swigCPtr.Handle != IntPtr.Zero) {
			// An owning wrapper cannot destroy the native participant from here. The flag is
			// cleared and MethodAccessException is thrown, which leaves swigCPtr set and skips
			// base.Dispose for this call. A later Dispose then finds the flag false and takes the
			// non-owning path.
			if (swigCMemOwn) {
			  swigCMemOwn = false;
			  throw new MethodAccessException("C++ destructor does not have public access");
			}
			// Non-owning path: only the managed handle is dropped, and the native participant is
			// left alive.
			swigCPtr = new HandleRef(null, IntPtr.Zero);
		  }
		  // Reached on both the non-owning and the already-zeroed paths, so the Entity base always
		  // gets to process its own state, including the upcast pointer.
		  base.Dispose(disposing);
		}
	  }

	  /// <summary>
	  /// Fills the caller-supplied qos object with the participant's current settings and returns
	  /// the native result code. If the native layer recorded an exception, that exception is
	  /// thrown instead of returning.
	  /// </summary>
	  public int get_qos(DomainParticipantQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_qos__SWIG_0(swigCPtr, DomainParticipantQos.getCPtr(qos));
		// The check runs after every native call that can record a failure. Retrieve takes the
		// stored exception, and throwing it here gives the caller a managed exception in place of
		// the result code.
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// This overload returns a wrapper built with ownership false around the pointer the native
	  /// call returns. Disposing that wrapper does not release the participant's native QoS.
	  /// </summary>
	  public DomainParticipantQos get_qos() {
		return new DomainParticipantQos(fastddsPINVOKE.DomainParticipant_get_qos__SWIG_1(swigCPtr), false);
	  }

	  /// <summary>
	  /// Sends the qos object's handle to the native participant; the returned code reports the
	  /// native outcome.
	  /// </summary>
	  public int set_qos(DomainParticipantQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_set_qos(swigCPtr, DomainParticipantQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// A zero pointer means no listener is attached and yields null. Otherwise the listener
	  /// wrapper is built without ownership.
	  /// </summary>
	  public DomainParticipantListener get_listener() {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_get_listener(swigCPtr);
		return (cPtr == IntPtr.Zero) ? null : new DomainParticipantListener(cPtr, false);
	  }

	  /// <summary>
	  /// Passing null for listener sends a zero handle through getCPtr. The native result code is
	  /// returned as is.
	  /// </summary>
	  public int set_listener(DomainParticipantListener listener) {
		return fastddsPINVOKE.DomainParticipant_set_listener__SWIG_0(swigCPtr, DomainParticipantListener.getCPtr(listener));
	  }

	  /// <summary>
	  /// timeout is an opaque wrapper around a native seconds value and is passed by its handle.
	  /// </summary>
	  public int set_listener(DomainParticipantListener listener, SWIGTYPE_p_std__chrono__seconds timeout) {
		int ret = fastddsPINVOKE.DomainParticipant_set_listener__SWIG_1(swigCPtr, DomainParticipantListener.getCPtr(listener), SWIGTYPE_p_std__chrono__seconds.getCPtr(timeout));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The StatusMask handle is passed along with the listener and limits which statuses are
	  /// routed to it.
	  /// </summary>
	  public int set_listener(DomainParticipantListener listener, StatusMask mask) {
		int ret = fastddsPINVOKE.DomainParticipant_set_listener__SWIG_2(swigCPtr, DomainParticipantListener.getCPtr(listener), StatusMask.getCPtr(mask));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Each set_listener overload maps to its own native entry point, distinguished by the
	  /// numeric suffix. The suffix follows the argument set, not a fixed ordering of meaning.
	  /// </summary>
	  public int set_listener(DomainParticipantListener listener, StatusMask mask, SWIGTYPE_p_std__chrono__seconds timeout) {
		int ret = fastddsPINVOKE.DomainParticipant_set_listener__SWIG_3(swigCPtr, DomainParticipantListener.getCPtr(listener), StatusMask.getCPtr(mask), SWIGTYPE_p_std__chrono__seconds.getCPtr(timeout));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Overrides the Entity version so that enable runs on the participant entry point, returning
	  /// its native code directly.
	  /// </summary>
	  public override int enable() {
		return fastddsPINVOKE.DomainParticipant_enable(swigCPtr);
	  }

	  /// <summary>
	  /// Every create_ method follows the same sequence: call the native factory, wrap a non-zero
	  /// pointer without ownership (or use null for zero), then throw any pending native exception.
	  /// Because the wrapper does not own the object, the native publisher is removed through
	  /// delete_publisher, not by disposing the returned wrapper.
	  /// </summary>
	  public Publisher create_publisher(PublisherQos qos, PublisherListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher__SWIG_0(swigCPtr, PublisherQos.getCPtr(qos), PublisherListener.getCPtr(listener), StatusMask.getCPtr(mask));
		// The wrapper is built before the exception check. If an exception is pending, this
		// wrapper is discarded and the caller only sees the exception.
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Omits mask and calls a separate two-argument native entry point, which receives no mask
	  /// value from here.
	  /// </summary>
	  public Publisher create_publisher(PublisherQos qos, PublisherListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher__SWIG_1(swigCPtr, PublisherQos.getCPtr(qos), PublisherListener.getCPtr(listener));
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Only the QoS handle is sent; no listener or mask is passed.
	  /// </summary>
	  public Publisher create_publisher(PublisherQos qos) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher__SWIG_2(swigCPtr, PublisherQos.getCPtr(qos));
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The profile name is marshalled as a string, and the publisher's QoS comes from that named
	  /// profile instead of a PublisherQos object.
	  /// </summary>
	  public Publisher create_publisher_with_profile(string profile_name, PublisherListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher_with_profile__SWIG_0(swigCPtr, profile_name, PublisherListener.getCPtr(listener), StatusMask.getCPtr(mask));
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Same as the three-argument form, but no mask is sent.
	  /// </summary>
	  public Publisher create_publisher_with_profile(string profile_name, PublisherListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher_with_profile__SWIG_1(swigCPtr, profile_name, PublisherListener.getCPtr(listener));
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Only the profile name is sent; the native side gets neither a listener nor a mask.
	  /// </summary>
	  public Publisher create_publisher_with_profile(string profile_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_publisher_with_profile__SWIG_2(swigCPtr, profile_name);
		Publisher ret = (cPtr == IntPtr.Zero) ? null : new Publisher(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Passes the publisher's handle back to the participant. The managed Publisher wrapper is
	  /// left as it is and still holds its handle afterwards.
	  /// </summary>
	  public int delete_publisher(Publisher publisher) {
		return fastddsPINVOKE.DomainParticipant_delete_publisher(swigCPtr, Publisher.getCPtr(publisher));
	  }

	  /// <summary>
	  /// Subscriber counterpart of create_publisher, with the same wrap, null-on-zero and
	  /// exception-check sequence.
	  /// </summary>
	  public Subscriber create_subscriber(SubscriberQos qos, SubscriberListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber__SWIG_0(swigCPtr, SubscriberQos.getCPtr(qos), SubscriberListener.getCPtr(listener), StatusMask.getCPtr(mask));
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// No mask is sent; this calls the two-argument native entry point.
	  /// </summary>
	  public Subscriber create_subscriber(SubscriberQos qos, SubscriberListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber__SWIG_1(swigCPtr, SubscriberQos.getCPtr(qos), SubscriberListener.getCPtr(listener));
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Only the QoS handle is sent.
	  /// </summary>
	  public Subscriber create_subscriber(SubscriberQos qos) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber__SWIG_2(swigCPtr, SubscriberQos.getCPtr(qos));
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The subscriber's QoS is taken from the named profile instead of a SubscriberQos object.
	  /// </summary>
	  public Subscriber create_subscriber_with_profile(string profile_name, SubscriberListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber_with_profile__SWIG_0(swigCPtr, profile_name, SubscriberListener.getCPtr(listener), StatusMask.getCPtr(mask));
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// No mask is sent.
	  /// </summary>
	  public Subscriber create_subscriber_with_profile(string profile_name, SubscriberListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber_with_profile__SWIG_1(swigCPtr, profile_name, SubscriberListener.getCPtr(listener));
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Only the profile name is sent.
	  /// </summary>
	  public Subscriber create_subscriber_with_profile(string profile_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_subscriber_with_profile__SWIG_2(swigCPtr, profile_name);
		Subscriber ret = (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The managed Subscriber wrapper is not changed by this call.
	  /// </summary>
	  public int delete_subscriber(Subscriber subscriber) {
		return fastddsPINVOKE.DomainParticipant_delete_subscriber(swigCPtr, Subscriber.getCPtr(subscriber));
	  }

	  /// <summary>
	  /// topic_name and type_name are marshalled as strings. The type name is matched on the native
	  /// side; register_type is how this class makes a type name known to the participant.
	  /// </summary>
	  public Topic create_topic(string topic_name, string type_name, TopicQos qos, TopicListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic__SWIG_0(swigCPtr, topic_name, type_name, TopicQos.getCPtr(qos), TopicListener.getCPtr(listener), StatusMask.getCPtr(mask));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// No mask is sent.
	  /// </summary>
	  public Topic create_topic(string topic_name, string type_name, TopicQos qos, TopicListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic__SWIG_1(swigCPtr, topic_name, type_name, TopicQos.getCPtr(qos), TopicListener.getCPtr(listener));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Only the QoS handle accompanies the two names.
	  /// </summary>
	  public Topic create_topic(string topic_name, string type_name, TopicQos qos) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic__SWIG_2(swigCPtr, topic_name, type_name, TopicQos.getCPtr(qos));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Topic QoS comes from profile_name, while topic_name and type_name are still given
	  /// explicitly.
	  /// </summary>
	  public Topic create_topic_with_profile(string topic_name, string type_name, string profile_name, TopicListener listener, StatusMask mask) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic_with_profile__SWIG_0(swigCPtr, topic_name, type_name, profile_name, TopicListener.getCPtr(listener), StatusMask.getCPtr(mask));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// No mask is sent.
	  /// </summary>
	  public Topic create_topic_with_profile(string topic_name, string type_name, string profile_name, TopicListener listener) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic_with_profile__SWIG_1(swigCPtr, topic_name, type_name, profile_name, TopicListener.getCPtr(listener));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The profile-based form with no listener or mask.
	  /// </summary>
	  public Topic create_topic_with_profile(string topic_name, string type_name, string profile_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_topic_with_profile__SWIG_2(swigCPtr, topic_name, type_name, profile_name);
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The managed Topic wrapper keeps its handle after this call.
	  /// </summary>
	  public int delete_topic(Topic topic) {
		return fastddsPINVOKE.DomainParticipant_delete_topic(swigCPtr, Topic.getCPtr(topic));
	  }

	  /// <summary>
	  /// Builds a filtered view over related_topic. The filter expression goes as a string and its
	  /// parameters as a StringVector handle.
	  /// </summary>
	  public ContentFilteredTopic create_contentfilteredtopic(string name, Topic related_topic, string filter_expression, StringVector expression_parameters) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_contentfilteredtopic__SWIG_0(swigCPtr, name, Topic.getCPtr(related_topic), filter_expression, StringVector.getCPtr(expression_parameters));
		ContentFilteredTopic ret = (cPtr == IntPtr.Zero) ? null : new ContentFilteredTopic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// filter_class_name is the same kind of key that register_content_filter_factory and
	  /// lookup_content_filter_factory use.
	  /// </summary>
	  public ContentFilteredTopic create_contentfilteredtopic(string name, Topic related_topic, string filter_expression, StringVector expression_parameters, string filter_class_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_contentfilteredtopic__SWIG_1(swigCPtr, name, Topic.getCPtr(related_topic), filter_expression, StringVector.getCPtr(expression_parameters), filter_class_name);
		ContentFilteredTopic ret = (cPtr == IntPtr.Zero) ? null : new ContentFilteredTopic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  public int delete_contentfilteredtopic(ContentFilteredTopic a_contentfilteredtopic) {
		return fastddsPINVOKE.DomainParticipant_delete_contentfilteredtopic(swigCPtr, ContentFilteredTopic.getCPtr(a_contentfilteredtopic));
	  }

	  /// <summary>
	  /// The result is an opaque pointer wrapper with no members beyond its handle, so its main use
	  /// is being passed back, for example to delete_multitopic.
	  /// </summary>
	  public SWIGTYPE_p_eprosima__fastdds__dds__MultiTopic create_multitopic(string name, string type_name, string subscription_expression, StringVector expression_parameters) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_create_multitopic(swigCPtr, name, type_name, subscription_expression, StringVector.getCPtr(expression_parameters));
		SWIGTYPE_p_eprosima__fastdds__dds__MultiTopic ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__MultiTopic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The opaque wrapper's handle is passed back to the native side for deletion.
	  /// </summary>
	  public int delete_multitopic(SWIGTYPE_p_eprosima__fastdds__dds__MultiTopic a_multitopic) {
		return fastddsPINVOKE.DomainParticipant_delete_multitopic(swigCPtr, SWIGTYPE_p_eprosima__fastdds__dds__MultiTopic.getCPtr(a_multitopic));
	  }

	  /// <summary>
	  /// timeout is sent as a Time_t handle. A zero result pointer gives null, which is what the
	  /// caller gets when native code returns no topic.
	  /// </summary>
	  public Topic find_topic(string topic_name, Time_t timeout) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_find_topic(swigCPtr, topic_name, Time_t.getCPtr(timeout));
		Topic ret = (cPtr == IntPtr.Zero) ? null : new Topic(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Returns the general TopicDescription wrapper rather than Topic, built without ownership,
	  /// or null for a zero pointer.
	  /// </summary>
	  public TopicDescription lookup_topicdescription(string topic_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_lookup_topicdescription(swigCPtr, topic_name);
		TopicDescription ret = (cPtr == IntPtr.Zero) ? null : new TopicDescription(cPtr, false);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The built-in subscriber is wrapped without ownership like created subscribers; this call
	  /// returns without a pending-exception check.
	  /// </summary>
	  public Subscriber get_builtin_subscriber() {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_get_builtin_subscriber(swigCPtr);
		return (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
	  }

	  /// <summary>
	  /// The four ignore_ methods each take an InstanceHandle_t handle, for example one gathered
	  /// through get_discovered_participants, and return the native result code.
	  /// </summary>
	  public int ignore_participant(InstanceHandle_t handle) {
		int ret = fastddsPINVOKE.DomainParticipant_ignore_participant(swigCPtr, InstanceHandle_t.getCPtr(handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Same shape as ignore_participant, aimed at a topic handle.
	  /// </summary>
	  public int ignore_topic(InstanceHandle_t handle) {
		int ret = fastddsPINVOKE.DomainParticipant_ignore_topic(swigCPtr, InstanceHandle_t.getCPtr(handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Same shape, aimed at a publication handle.
	  /// </summary>
	  public int ignore_publication(InstanceHandle_t handle) {
		int ret = fastddsPINVOKE.DomainParticipant_ignore_publication(swigCPtr, InstanceHandle_t.getCPtr(handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Same shape, aimed at a subscription handle.
	  /// </summary>
	  public int ignore_subscription(InstanceHandle_t handle) {
		int ret = fastddsPINVOKE.DomainParticipant_ignore_subscription(swigCPtr, InstanceHandle_t.getCPtr(handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The domain id arrives as an unsigned 32-bit value straight from native code.
	  /// </summary>
	  public uint get_domain_id() {
		return fastddsPINVOKE.DomainParticipant_get_domain_id(swigCPtr);
	  }

	  /// <summary>
	  /// Runs the native bulk deletion. Managed wrappers previously returned for contained entities
	  /// are not updated and keep their old handles.
	  /// </summary>
	  public int delete_contained_entities() {
		return fastddsPINVOKE.DomainParticipant_delete_contained_entities(swigCPtr);
	  }

	  /// <summary>
	  /// Returns the native result code directly.
	  /// </summary>
	  public int assert_liveliness() {
		return fastddsPINVOKE.DomainParticipant_assert_liveliness(swigCPtr);
	  }

	  /// <summary>
	  /// Sets the participant's default publisher QoS; get_default_publisher_qos reads it back.
	  /// </summary>
	  public int set_default_publisher_qos(PublisherQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_set_default_publisher_qos(swigCPtr, PublisherQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Returns a non-owning wrapper around the native default, so disposing it releases nothing
	  /// native.
	  /// </summary>
	  public PublisherQos get_default_publisher_qos() {
		return new PublisherQos(fastddsPINVOKE.DomainParticipant_get_default_publisher_qos__SWIG_0(swigCPtr), false);
	  }

	  /// <summary>
	  /// Fills the caller's object instead of returning a wrapper, and throws any pending native
	  /// exception.
	  /// </summary>
	  public int get_default_publisher_qos(PublisherQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_publisher_qos__SWIG_1(swigCPtr, PublisherQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills qos from the named profile and returns the native code.
	  /// </summary>
	  public int get_publisher_qos_from_profile(string profile_name, PublisherQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_publisher_qos_from_profile(swigCPtr, profile_name, PublisherQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Reads publisher QoS from the xml string. Without profile_name, the native entry point
	  /// decides which entry to use.
	  /// </summary>
	  public int get_publisher_qos_from_xml(string xml, PublisherQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_publisher_qos_from_xml__SWIG_0(swigCPtr, xml, PublisherQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// profile_name selects the entry within xml.
	  /// </summary>
	  public int get_publisher_qos_from_xml(string xml, PublisherQos qos, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_publisher_qos_from_xml__SWIG_1(swigCPtr, xml, PublisherQos.getCPtr(qos), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills qos from the default entry the native side finds in xml.
	  /// </summary>
	  public int get_default_publisher_qos_from_xml(string xml, PublisherQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_publisher_qos_from_xml(swigCPtr, xml, PublisherQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Subscriber counterpart of set_default_publisher_qos.
	  /// </summary>
	  public int set_default_subscriber_qos(SubscriberQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_set_default_subscriber_qos(swigCPtr, SubscriberQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Non-owning wrapper around the native default subscriber QoS.
	  /// </summary>
	  public SubscriberQos get_default_subscriber_qos() {
		return new SubscriberQos(fastddsPINVOKE.DomainParticipant_get_default_subscriber_qos__SWIG_0(swigCPtr), false);
	  }

	  /// <summary>
	  /// Fills the caller's SubscriberQos object.
	  /// </summary>
	  public int get_default_subscriber_qos(SubscriberQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_subscriber_qos__SWIG_1(swigCPtr, SubscriberQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills qos from the named subscriber profile.
	  /// </summary>
	  public int get_subscriber_qos_from_profile(string profile_name, SubscriberQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_subscriber_qos_from_profile(swigCPtr, profile_name, SubscriberQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// No profile name is sent; the native entry point picks the entry.
	  /// </summary>
	  public int get_subscriber_qos_from_xml(string xml, SubscriberQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_subscriber_qos_from_xml__SWIG_0(swigCPtr, xml, SubscriberQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// profile_name selects the entry in xml.
	  /// </summary>
	  public int get_subscriber_qos_from_xml(string xml, SubscriberQos qos, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_subscriber_qos_from_xml__SWIG_1(swigCPtr, xml, SubscriberQos.getCPtr(qos), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Default-entry variant for subscribers.
	  /// </summary>
	  public int get_default_subscriber_qos_from_xml(string xml, SubscriberQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_subscriber_qos_from_xml(swigCPtr, xml, SubscriberQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Topic counterpart of the default QoS setters.
	  /// </summary>
	  public int set_default_topic_qos(TopicQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_set_default_topic_qos(swigCPtr, TopicQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Non-owning wrapper around the native default topic QoS.
	  /// </summary>
	  public TopicQos get_default_topic_qos() {
		return new TopicQos(fastddsPINVOKE.DomainParticipant_get_default_topic_qos__SWIG_0(swigCPtr), false);
	  }

	  /// <summary>
	  /// Fills the caller's TopicQos object.
	  /// </summary>
	  public int get_default_topic_qos(TopicQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_topic_qos__SWIG_1(swigCPtr, TopicQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills only the QoS from the named topic profile.
	  /// </summary>
	  public int get_topic_qos_from_profile(string profile_name, TopicQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_profile__SWIG_0(swigCPtr, profile_name, TopicQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// topic_name and topic_data_type are handles to native strings, not managed strings like
	  /// profile_name, and are passed alongside qos to the native call.
	  /// </summary>
	  public int get_topic_qos_from_profile(string profile_name, TopicQos qos, SWIGTYPE_p_std__string topic_name, SWIGTYPE_p_std__string topic_data_type) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_profile__SWIG_1(swigCPtr, profile_name, TopicQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), SWIGTYPE_p_std__string.getCPtr(topic_data_type));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The four get_topic_qos_from_xml overloads differ only in whether they send the native
	  /// string handles and a profile name; each maps to its own numbered entry point.
	  /// </summary>
	  public int get_topic_qos_from_xml(string xml, TopicQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_xml__SWIG_0(swigCPtr, xml, TopicQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Sends the two native string handles but no profile name.
	  /// </summary>
	  public int get_topic_qos_from_xml(string xml, TopicQos qos, SWIGTYPE_p_std__string topic_name, SWIGTYPE_p_std__string topic_data_type) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_xml__SWIG_1(swigCPtr, xml, TopicQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), SWIGTYPE_p_std__string.getCPtr(topic_data_type));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Sends a profile name but no native string handles.
	  /// </summary>
	  public int get_topic_qos_from_xml(string xml, TopicQos qos, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_xml__SWIG_2(swigCPtr, xml, TopicQos.getCPtr(qos), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// The fullest form: native string handles plus profile name.
	  /// </summary>
	  public int get_topic_qos_from_xml(string xml, TopicQos qos, SWIGTYPE_p_std__string topic_name, SWIGTYPE_p_std__string topic_data_type, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_topic_qos_from_xml__SWIG_3(swigCPtr, xml, TopicQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), SWIGTYPE_p_std__string.getCPtr(topic_data_type), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Default-entry variant that fills only qos.
	  /// </summary>
	  public int get_default_topic_qos_from_xml(string xml, TopicQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_topic_qos_from_xml__SWIG_0(swigCPtr, xml, TopicQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Default-entry variant that also sends the two native string handles.
	  /// </summary>
	  public int get_default_topic_qos_from_xml(string xml, TopicQos qos, SWIGTYPE_p_std__string topic_name, SWIGTYPE_p_std__string topic_data_type) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_topic_qos_from_xml__SWIG_1(swigCPtr, xml, TopicQos.getCPtr(qos), SWIGTYPE_p_std__string.getCPtr(topic_name), SWIGTYPE_p_std__string.getCPtr(topic_data_type));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Replier QoS from a named profile.
	  /// </summary>
	  public int get_replier_qos_from_profile(string profile_name, ReplierQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_replier_qos_from_profile(swigCPtr, profile_name, ReplierQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Replier QoS from XML with no profile name.
	  /// </summary>
	  public int get_replier_qos_from_xml(string xml, ReplierQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_replier_qos_from_xml__SWIG_0(swigCPtr, xml, ReplierQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// profile_name selects the entry within xml.
	  /// </summary>
	  public int get_replier_qos_from_xml(string xml, ReplierQos qos, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_replier_qos_from_xml__SWIG_1(swigCPtr, xml, ReplierQos.getCPtr(qos), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Default replier entry from xml.
	  /// </summary>
	  public int get_default_replier_qos_from_xml(string xml, ReplierQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_replier_qos_from_xml(swigCPtr, xml, ReplierQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Requester QoS from a named profile.
	  /// </summary>
	  public int get_requester_qos_from_profile(string profile_name, RequesterQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_requester_qos_from_profile(swigCPtr, profile_name, RequesterQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Requester QoS from XML with no profile name.
	  /// </summary>
	  public int get_requester_qos_from_xml(string xml, RequesterQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_requester_qos_from_xml__SWIG_0(swigCPtr, xml, RequesterQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// profile_name selects the entry within xml.
	  /// </summary>
	  public int get_requester_qos_from_xml(string xml, RequesterQos qos, string profile_name) {
		int ret = fastddsPINVOKE.DomainParticipant_get_requester_qos_from_xml__SWIG_1(swigCPtr, xml, RequesterQos.getCPtr(qos), profile_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Default requester entry from xml.
	  /// </summary>
	  public int get_default_requester_qos_from_xml(string xml, RequesterQos qos) {
		int ret = fastddsPINVOKE.DomainParticipant_get_default_requester_qos_from_xml(swigCPtr, xml, RequesterQos.getCPtr(qos));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills the supplied InstanceHandleVector. Each handle can then be passed to
	  /// get_discovered_participant_data or ignore_participant.
	  /// </summary>
	  public int get_discovered_participants(InstanceHandleVector participant_handles) {
		int ret = fastddsPINVOKE.DomainParticipant_get_discovered_participants(swigCPtr, InstanceHandleVector.getCPtr(participant_handles));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Argument order is data first, handle second: the handle picks the participant and
	  /// participant_data is the object filled.
	  /// </summary>
	  public int get_discovered_participant_data(ParticipantBuiltinTopicData participant_data, InstanceHandle_t participant_handle) {
		int ret = fastddsPINVOKE.DomainParticipant_get_discovered_participant_data(swigCPtr, ParticipantBuiltinTopicData.getCPtr(participant_data), InstanceHandle_t.getCPtr(participant_handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Fills the vector with discovered topic handles for use with get_discovered_topic_data.
	  /// </summary>
	  public int get_discovered_topics(InstanceHandleVector topic_handles) {
		int ret = fastddsPINVOKE.DomainParticipant_get_discovered_topics(swigCPtr, InstanceHandleVector.getCPtr(topic_handles));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// topic_data is an opaque wrapper filled through its handle.
	  /// </summary>
	  public int get_discovered_topic_data(SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData topic_data, InstanceHandle_t topic_handle) {
		int ret = fastddsPINVOKE.DomainParticipant_get_discovered_topic_data(swigCPtr, SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData.getCPtr(topic_data), InstanceHandle_t.getCPtr(topic_handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// recursive is sent as a plain bool alongside the handle; the one-argument overload calls
	  /// its own native entry point without it.
	  /// </summary>
	  public bool contains_entity(InstanceHandle_t a_handle, bool recursive) {
		bool ret = fastddsPINVOKE.DomainParticipant_contains_entity__SWIG_0(swigCPtr, InstanceHandle_t.getCPtr(a_handle), recursive);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Sends only the handle.
	  /// </summary>
	  public bool contains_entity(InstanceHandle_t a_handle) {
		bool ret = fastddsPINVOKE.DomainParticipant_contains_entity__SWIG_1(swigCPtr, InstanceHandle_t.getCPtr(a_handle));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Writes the current time into the caller's Time_t object and returns the native code.
	  /// </summary>
	  public int get_current_time(Time_t current_time) {
		int ret = fastddsPINVOKE.DomainParticipant_get_current_time(swigCPtr, Time_t.getCPtr(current_time));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Registers type under the explicit type_name; that name is what create_topic and
	  /// unregister_type later refer to.
	  /// </summary>
	  public int register_type(TypeSupport type, string type_name) {
		int ret = fastddsPINVOKE.DomainParticipant_register_type__SWIG_0(swigCPtr, TypeSupport.getCPtr(type), type_name);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Sends no name, so the registered name is whatever the native entry point takes for this
	  /// TypeSupport.
	  /// </summary>
	  public int register_type(TypeSupport type) {
		int ret = fastddsPINVOKE.DomainParticipant_register_type__SWIG_1(swigCPtr, TypeSupport.getCPtr(type));
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Removes a registration by name and returns the native code.
	  /// </summary>
	  public int unregister_type(string typeName) {
		int ret = fastddsPINVOKE.DomainParticipant_unregister_type(swigCPtr, typeName);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Unlike the entity getters, the TypeSupport wrapper is built with ownership true, so
	  /// disposing it is tied to releasing the returned native object.
	  /// </summary>
	  public TypeSupport find_type(string type_name) {
		TypeSupport ret = new TypeSupport(fastddsPINVOKE.DomainParticipant_find_type(swigCPtr, type_name), true);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Non-owning wrapper around the handle the native call returns.
	  /// </summary>
	  public InstanceHandle_t get_instance_handle() {
		return new InstanceHandle_t(fastddsPINVOKE.DomainParticipant_get_instance_handle(swigCPtr), false);
	  }

	  /// <summary>
	  /// Non-owning wrapper around the participant's GUID.
	  /// </summary>
	  public GUID_t guid() {
		return new GUID_t(fastddsPINVOKE.DomainParticipant_guid(swigCPtr), false);
	  }

	  /// <summary>
	  /// Owning wrapper: the caller's StringVector is responsible for the native vector.
	  /// </summary>
	  public StringVector get_participant_names() {
		return new StringVector(fastddsPINVOKE.DomainParticipant_get_participant_names(swigCPtr), true);
	  }

	  /// <summary>
	  /// kind is an enum cast to int for the native signature, and userId is sent as an unsigned
	  /// 16-bit value.
	  /// </summary>
	  public bool new_remote_endpoint_discovered(GUID_t partguid, ushort userId, EndpointKind_t kind) {
		bool ret = fastddsPINVOKE.DomainParticipant_new_remote_endpoint_discovered(swigCPtr, GUID_t.getCPtr(partguid), userId, (int)kind);
		if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
		return ret;
	  }

	  /// <summary>
	  /// Stores filter_factory under filter_class_name, the key later used by
	  /// create_contentfilteredtopic, lookup_content_filter_factory and
	  /// unregister_content_filter_factory.
	  /// </summary>
	  public int register_content_filter_factory(string filter_class_name, IContentFilterFactory filter_factory) {
		return fastddsPINVOKE.DomainParticipant_register_content_filter_factory(swigCPtr, filter_class_name, IContentFilterFactory.getCPtr(filter_factory));
	  }

	  /// <summary>
	  /// Returns null when nothing is registered under the name, otherwise a non-owning wrapper.
	  /// </summary>
	  public IContentFilterFactory lookup_content_filter_factory(string filter_class_name) {
		IntPtr cPtr = fastddsPINVOKE.DomainParticipant_lookup_content_filter_factory(swigCPtr, filter_class_name);
		return (cPtr == IntPtr.Zero) ? null : new IContentFilterFactory(cPtr, false);
	  }

	  /// <summary>
	  /// Removes the factory registered under filter_class_name and returns the native code.
	  /// </summary>
	  public int unregister_content_filter_factory(string filter_class_name) {
		return fastddsPINVOKE.DomainParticipant_unregister_content_filter_factory(swigCPtr, filter_class_name);
	  }
	}
}
