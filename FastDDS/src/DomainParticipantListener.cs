/*
 * Lets managed code receive DDS participant, discovery and publication-side callbacks from native
 * code by wrapping a native listener object and routing its callbacks into overridable C# methods.
 * Construction creates the native listener, then inspects the runtime type by reflection and gives
 * native code a delegate only for each callback a subclass overrides. Native calls arrive at the
 * private director methods, which wrap raw pointers in non-owning objects and call the virtual
 * methods. The inherited swigCMemOwn flag records ownership of the native object, and Dispose and
 * swigRelease check it before deleting the object or giving up the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class DomainParticipantListener : PublisherListener {
  /// <summary>
  /// Pointer to the native listener typed as this class. The base class keeps its own handle to the
  /// upcast pointer.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted to the native base-class type, while this class keeps
  /// the original, because the two addresses can differ under native inheritance. cMemoryOwn
  /// decides whether Dispose deletes the native object.
  /// </summary>
  internal DomainParticipantListener(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DomainParticipantListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns a zero handle for null, so a native call can be given no listener without a separate
  /// check.
  /// </summary>
  internal static HandleRef getCPtr(DomainParticipantListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native listener to the caller. The flag is cleared before Dispose so
  /// the native object is not deleted, and the handle is read first because Dispose zeroes it.
  /// Throws if this wrapper does not own the memory; null yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(DomainParticipantListener obj) {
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
  /// Runs under a lock on the instance so that concurrent calls delete at most once. The ownership
  /// flag is cleared before the native delete and the handle is zeroed afterwards, so a second call
  /// finds a zero handle and skips the delete. A non-owning wrapper only drops its handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DomainParticipantListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a native listener owned by this wrapper, then connects directors. The connect step has
  /// to follow construction because it uses swigCPtr and the runtime type of the subclass.
  /// </summary>
  public DomainParticipantListener() : this(fastddsPINVOKE.new_DomainParticipantListener(), true) {
    SwigDirectorConnect();
  }

  public virtual void on_participant_discovery(DomainParticipant participant, ParticipantDiscoveryStatus reason, ParticipantBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored) {
    // When a subclass overrides this method, the explicit entry point runs the native default
    // implementation. A base call from the override therefore does not route back through the
    // director into the same override.
    if (SwigDerivedClassHasMethod("on_participant_discovery", swigMethodTypes5)) fastddsPINVOKE.DomainParticipantListener_on_participant_discoverySwigExplicitDomainParticipantListener(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, ParticipantBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored)); else fastddsPINVOKE.DomainParticipantListener_on_participant_discovery(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, ParticipantBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored));
    // Native code records an exception instead of throwing it across the boundary, and it is
    // rethrown here as a managed exception.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_data_reader_discovery(DomainParticipant participant, ReaderDiscoveryStatus reason, SubscriptionBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored) {
    // Same dispatch rule as on_participant_discovery, applied to reader discovery.
    if (SwigDerivedClassHasMethod("on_data_reader_discovery", swigMethodTypes6)) fastddsPINVOKE.DomainParticipantListener_on_data_reader_discoverySwigExplicitDomainParticipantListener(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, SubscriptionBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored)); else fastddsPINVOKE.DomainParticipantListener_on_data_reader_discovery(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, SubscriptionBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_data_writer_discovery(DomainParticipant participant, WriterDiscoveryStatus reason, PublicationBuiltinTopicData info, SWIGTYPE_p_bool should_be_ignored) {
    // Same dispatch rule as on_participant_discovery, applied to writer discovery.
    if (SwigDerivedClassHasMethod("on_data_writer_discovery", swigMethodTypes7)) fastddsPINVOKE.DomainParticipantListener_on_data_writer_discoverySwigExplicitDomainParticipantListener(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, PublicationBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored)); else fastddsPINVOKE.DomainParticipantListener_on_data_writer_discovery(swigCPtr, DomainParticipant.getCPtr(participant), (int)reason, PublicationBuiltinTopicData.getCPtr(info), SWIGTYPE_p_bool.getCPtr(should_be_ignored));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Creates a delegate only for each callback the runtime type overrides; the rest stay null and
  /// are passed to native code as null. The delegates are stored in fields so they remain reachable
  /// while native code holds function pointers to them, since the garbage collector does not track
  /// those pointers.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_publication_matched", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateDomainParticipantListener_0(SwigDirectorMethodon_publication_matched);
    if (SwigDerivedClassHasMethod("on_offered_deadline_missed", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateDomainParticipantListener_1(SwigDirectorMethodon_offered_deadline_missed);
    if (SwigDerivedClassHasMethod("on_offered_incompatible_qos", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateDomainParticipantListener_2(SwigDirectorMethodon_offered_incompatible_qos);
    if (SwigDerivedClassHasMethod("on_liveliness_lost", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateDomainParticipantListener_3(SwigDirectorMethodon_liveliness_lost);
    if (SwigDerivedClassHasMethod("on_unacknowledged_sample_removed", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateDomainParticipantListener_4(SwigDirectorMethodon_unacknowledged_sample_removed);
    if (SwigDerivedClassHasMethod("on_participant_discovery", swigMethodTypes5))
      swigDelegate5 = new SwigDelegateDomainParticipantListener_5(SwigDirectorMethodon_participant_discovery);
    if (SwigDerivedClassHasMethod("on_data_reader_discovery", swigMethodTypes6))
      swigDelegate6 = new SwigDelegateDomainParticipantListener_6(SwigDirectorMethodon_data_reader_discovery);
    if (SwigDerivedClassHasMethod("on_data_writer_discovery", swigMethodTypes7))
      swigDelegate7 = new SwigDelegateDomainParticipantListener_7(SwigDirectorMethodon_data_writer_discovery);
    // The argument order must match the numbering 0 to 7 used by the delegate types and
    // swigMethodTypes.
    fastddsPINVOKE.DomainParticipantListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5, swigDelegate6, swigDelegate7);
  }

  /// <summary>
  /// Uses reflection on all public and non-public instance methods to find one with this name and
  /// exactly these parameter types. It counts only if it is virtual, declared in a subclass of
  /// DomainParticipantListener, and its base definition is declared elsewhere, which marks an
  /// override. A subclass overriding on_liveliness_lost(DataWriter, BaseStatus) gives true; a
  /// method hiding it with new, or an overload with other types, gives false.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo[] methodInfos = this.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    foreach (System.Reflection.MethodInfo methodInfo in methodInfos) {
      // The null check on DeclaringType protects the IsSubclassOf call further down.
      if (methodInfo.DeclaringType == null || methodInfo.Name != methodName)
        continue;
      System.Reflection.ParameterInfo[] parameterInfos = methodInfo.GetParameters();
      if (parameterInfos.Length != methodTypes.Length)
        continue;
      bool parametersMatch = true;
      for (int i = 0; i < parameterInfos.Length; i++) {
        // Types are compared for exact equality, so a parameter of a derived or base type is not a
        // match.
        if (parameterInfos[i].ParameterType != methodTypes[i]) {
          parametersMatch = false;
          break;
        }
      }
      if (!parametersMatch)
        continue;
      // Methods declared on DomainParticipantListener itself fail IsSubclassOf, so a plain
      // instance reports no overrides.
      if (methodInfo.IsVirtual && methodInfo.DeclaringType.IsSubclassOf(typeof(DomainParticipantListener)) && methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Director entry point called from native code. Pointers are wrapped with ownership false, so
  /// disposing the wrappers never deletes native memory. A zero writer pointer becomes null, while
  /// the status pointer is always wrapped.
  /// </summary>
  private void SwigDirectorMethodon_publication_matched(IntPtr writer, IntPtr info) {
    on_publication_matched((writer == IntPtr.Zero ? null : new DataWriter(writer, false)), new PublicationMatchedStatus(info, false));
  }

  private void SwigDirectorMethodon_offered_deadline_missed(IntPtr writer, IntPtr status) {
    on_offered_deadline_missed((writer == IntPtr.Zero ? null : new DataWriter(writer, false)), new DeadlineMissedStatus(status, false));
  }

  private void SwigDirectorMethodon_offered_incompatible_qos(IntPtr writer, IntPtr status) {
    on_offered_incompatible_qos((writer == IntPtr.Zero ? null : new DataWriter(writer, false)), new IncompatibleQosStatus(status, false));
  }

  private void SwigDirectorMethodon_liveliness_lost(IntPtr writer, IntPtr status) {
    on_liveliness_lost((writer == IntPtr.Zero ? null : new DataWriter(writer, false)), new BaseStatus(status, false));
  }

  private void SwigDirectorMethodon_unacknowledged_sample_removed(IntPtr writer, IntPtr instance) {
    on_unacknowledged_sample_removed((writer == IntPtr.Zero ? null : new DataWriter(writer, false)), new InstanceHandle_t(instance, false));
  }

  /// <summary>
  /// The integer reason is cast to the enum without a range check, so a native value with no named
  /// member arrives as an unnamed enum value.
  /// </summary>
  private void SwigDirectorMethodon_participant_discovery(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored) {
    on_participant_discovery((participant == IntPtr.Zero ? null : new DomainParticipant(participant, false)), (ParticipantDiscoveryStatus)reason, new ParticipantBuiltinTopicData(info, false), new SWIGTYPE_p_bool(should_be_ignored, false));
  }

  private void SwigDirectorMethodon_data_reader_discovery(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored) {
    on_data_reader_discovery((participant == IntPtr.Zero ? null : new DomainParticipant(participant, false)), (ReaderDiscoveryStatus)reason, new SubscriptionBuiltinTopicData(info, false), new SWIGTYPE_p_bool(should_be_ignored, false));
  }

  private void SwigDirectorMethodon_data_writer_discovery(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored) {
    on_data_writer_discovery((participant == IntPtr.Zero ? null : new DomainParticipant(participant, false)), (WriterDiscoveryStatus)reason, new PublicationBuiltinTopicData(info, false), new SWIGTYPE_p_bool(should_be_ignored, false));
  }

  /// <summary>
  /// Signatures that native code calls through. The numbers 0 to 7 match the swigDelegate fields,
  /// the swigMethodTypes arrays and the argument order of director_connect.
  /// </summary>
  public delegate void SwigDelegateDomainParticipantListener_0(IntPtr writer, IntPtr info);
  public delegate void SwigDelegateDomainParticipantListener_1(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDomainParticipantListener_2(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDomainParticipantListener_3(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDomainParticipantListener_4(IntPtr writer, IntPtr instance);
  public delegate void SwigDelegateDomainParticipantListener_5(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored);
  public delegate void SwigDelegateDomainParticipantListener_6(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored);
  public delegate void SwigDelegateDomainParticipantListener_7(IntPtr participant, int reason, IntPtr info, IntPtr should_be_ignored);

  /// <summary>
  /// These fields keep the delegates alive for as long as the object lives, so the delegates handed
  /// to native code are not collected. A field stays null when its callback is not overridden.
  /// </summary>
  private SwigDelegateDomainParticipantListener_0 swigDelegate0;
  private SwigDelegateDomainParticipantListener_1 swigDelegate1;
  private SwigDelegateDomainParticipantListener_2 swigDelegate2;
  private SwigDelegateDomainParticipantListener_3 swigDelegate3;
  private SwigDelegateDomainParticipantListener_4 swigDelegate4;
  private SwigDelegateDomainParticipantListener_5 swigDelegate5;
  private SwigDelegateDomainParticipantListener_6 swigDelegate6;
  private SwigDelegateDomainParticipantListener_7 swigDelegate7;

  /// <summary>
  /// Parameter type lists that SwigDerivedClassHasMethod matches exactly against the subclass's
  /// methods. Each list must equal the public callback's signature, or overrides go undetected.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(DataWriter), typeof(PublicationMatchedStatus) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(DataWriter), typeof(DeadlineMissedStatus) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(DataWriter), typeof(IncompatibleQosStatus) };
  private static Type[] swigMethodTypes3 = new Type[] { typeof(DataWriter), typeof(BaseStatus) };
  private static Type[] swigMethodTypes4 = new Type[] { typeof(DataWriter), typeof(InstanceHandle_t) };
  private static Type[] swigMethodTypes5 = new Type[] { typeof(DomainParticipant), typeof(ParticipantDiscoveryStatus), typeof(ParticipantBuiltinTopicData), typeof(SWIGTYPE_p_bool) };
  private static Type[] swigMethodTypes6 = new Type[] { typeof(DomainParticipant), typeof(ReaderDiscoveryStatus), typeof(SubscriptionBuiltinTopicData), typeof(SWIGTYPE_p_bool) };
  private static Type[] swigMethodTypes7 = new Type[] { typeof(DomainParticipant), typeof(WriterDiscoveryStatus), typeof(PublicationBuiltinTopicData), typeof(SWIGTYPE_p_bool) };
}

}
