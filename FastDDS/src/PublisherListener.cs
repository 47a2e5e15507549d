/*
 * Lets managed code receive a native publisher's data writer event callbacks. The public
 * constructor creates an owned native listener, then registers delegates only for the callback
 * methods a subclass overrides. Native code then calls the private bridge methods, which wrap the
 * raw pointers and dispatch to the virtual handlers. Wrappers built from existing pointers, as
 * Publisher.get_listener does, skip this registration.
 */
namespace FastDDS {
public class PublisherListener : DataWriterListener {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  /// <summary>
  /// Connects no director delegates, so it only gives access to an existing native listener.
  /// </summary>
  internal PublisherListener(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.PublisherListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(PublisherListener obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(PublisherListener obj) {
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
  /// Clears ownership before deleting, so the base's Dispose only zeroes its own handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PublisherListener(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// SwigDirectorConnect runs after the native listener exists because it registers the delegates
  /// against this object's handle.
  /// </summary>
  public PublisherListener() : this(fastddsPINVOKE.new_PublisherListener(), true) {
    SwigDirectorConnect();
  }

  /// <summary>
  /// Delegate fields for callbacks that are not overridden stay null and are passed as null.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_publication_matched", swigMethodTypes0))
      swigDelegate0 = new SwigDelegatePublisherListener_0(SwigDirectorMethodon_publication_matched);
    if (SwigDerivedClassHasMethod("on_offered_deadline_missed", swigMethodTypes1))
      swigDelegate1 = new SwigDelegatePublisherListener_1(SwigDirectorMethodon_offered_deadline_missed);
    if (SwigDerivedClassHasMethod("on_offered_incompatible_qos", swigMethodTypes2))
      swigDelegate2 = new SwigDelegatePublisherListener_2(SwigDirectorMethodon_offered_incompatible_qos);
    if (SwigDerivedClassHasMethod("on_liveliness_lost", swigMethodTypes3))
      swigDelegate3 = new SwigDelegatePublisherListener_3(SwigDirectorMethodon_liveliness_lost);
    if (SwigDerivedClassHasMethod("on_unacknowledged_sample_removed", swigMethodTypes4))
      swigDelegate4 = new SwigDelegatePublisherListener_4(SwigDirectorMethodon_unacknowledged_sample_removed);
    fastddsPINVOKE.PublisherListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4);
  }

  /// <summary>
  /// Scans the runtime type's public and non-public instance methods for an exact name and
  /// parameter-type match. A match is accepted only if it is virtual, declared in a subclass of
  /// PublisherListener, and overrides a definition declared in another type. For example, a
  /// subclass override of on_liveliness_lost(DataWriter, BaseStatus) passes, while a method whose
  /// declaring type equals its base definition's type fails.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, global::System.Type[] methodTypes) {
    global::System.Reflection.MethodInfo[] methodInfos = this.GetType().GetMethods(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance);
    foreach (global::System.Reflection.MethodInfo methodInfo in methodInfos) {
      if (methodInfo.DeclaringType == null)
        continue;
      if (methodInfo.Name != methodName)
        continue;
      global::System.Reflection.ParameterInfo[] parameters = methodInfo.GetParameters();
      if (parameters.Length != methodTypes.Length)
        continue;
      bool parametersMatch = true;
      for (int i = 0; i < parameters.Length; i++) {
        if (parameters[i].ParameterType != methodTypes[i]) {
          parametersMatch = false;
          break;
        }
      }
      if (!parametersMatch)
        continue;
      if (methodInfo.IsVirtual && methodInfo.DeclaringType.IsSubclassOf(typeof(PublisherListener)) &&
        methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Bridge: a zero writer pointer becomes null, while the status pointer is always wrapped. Both
  /// wrappers are non-owning and are built fresh on each callback.
  /// </summary>
  private void SwigDirectorMethodon_publication_matched(global::System.IntPtr writer, global::System.IntPtr info) {
        on_publication_matched(writer == global::System.IntPtr.Zero ? null : new DataWriter(writer, false), new PublicationMatchedStatus(info, false));
  }

  private void SwigDirectorMethodon_offered_deadline_missed(global::System.IntPtr writer, global::System.IntPtr status) {
        on_offered_deadline_missed(writer == global::System.IntPtr.Zero ? null : new DataWriter(writer, false), new DeadlineMissedStatus(status, false));
  }

  private void SwigDirectorMethodon_offered_incompatible_qos(global::System.IntPtr writer, global::System.IntPtr status) {
        on_offered_incompatible_qos(writer == global::System.IntPtr.Zero ? null : new DataWriter(writer, false), new IncompatibleQosStatus(status, false));
  }

  private void SwigDirectorMethodon_liveliness_lost(global::System.IntPtr writer, global::System.IntPtr status) {
        on_liveliness_lost(writer == global::System.IntPtr.Zero ? null : new DataWriter(writer, false), new BaseStatus(status, false));
  }

  private void SwigDirectorMethodon_unacknowledged_sample_removed(global::System.IntPtr writer, global::System.IntPtr instance) {
        on_unacknowledged_sample_removed(writer == global::System.IntPtr.Zero ? null : new DataWriter(writer, false), new InstanceHandle_t(instance, false));
  }

  /// <summary>
  /// Signatures that native code calls back through: two raw pointers and no return value.
  /// </summary>
  public delegate void SwigDelegatePublisherListener_0(global::System.IntPtr writer, global::System.IntPtr info);
  public delegate void SwigDelegatePublisherListener_1(global::System.IntPtr writer, global::System.IntPtr status);
  public delegate void SwigDelegatePublisherListener_2(global::System.IntPtr writer, global::System.IntPtr status);
  public delegate void SwigDelegatePublisherListener_3(global::System.IntPtr writer, global::System.IntPtr status);
  public delegate void SwigDelegatePublisherListener_4(global::System.IntPtr writer, global::System.IntPtr instance);

  /// <summary>
  /// The fields keep the delegates reachable. Native code holds only function pointers, which the
  /// garbage collector does not track.
  /// </summary>
  private SwigDelegatePublisherListener_0 swigDelegate0;
  private SwigDelegatePublisherListener_1 swigDelegate1;
  private SwigDelegatePublisherListener_2 swigDelegate2;
  private SwigDelegatePublisherListener_3 swigDelegate3;
  private SwigDelegatePublisherListener_4 swigDelegate4;

  /// <summary>
  /// Exact parameter lists a subclass method must have for SwigDerivedClassHasMethod to count it as
  /// an override. Index n pairs with delegate n and its bridge method.
  /// </summary>
  private static global::System.Type[] swigMethodTypes0 = new global::System.Type[] { typeof(DataWriter), typeof(PublicationMatchedStatus) };
  private static global::System.Type[] swigMethodTypes1 = new global::System.Type[] { typeof(DataWriter), typeof(DeadlineMissedStatus) };
  private static global::System.Type[] swigMethodTypes2 = new global::System.Type[] { typeof(DataWriter), typeof(IncompatibleQosStatus) };
  private static global::System.Type[] swigMethodTypes3 = new global::System.Type[] { typeof(DataWriter), typeof(BaseStatus) };
  private static global::System.Type[] swigMethodTypes4 = new global::System.Type[] { typeof(DataWriter), typeof(InstanceHandle_t) };
}

}
