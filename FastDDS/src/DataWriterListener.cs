/*
 * Lets managed code receive data writer events from native code through overridable callbacks. The
 * public constructor creates a native listener, then connects a delegate for each callback the
 * runtime type overrides, found by reflection. Native code invokes those delegates, which wrap the
 * raw pointers and call the managed override. The base implementations of the virtual methods call
 * back into native code, and choose an explicit variant when a subclass overrides them. Dispose
 * and the finalizer delete the native listener only when this wrapper owns it.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class DataWriterListener : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True while this wrapper must delete the native listener; swigRelease and Dispose clear it.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing native listener without connecting any callbacks, as get_listener does. Only
  /// the public constructor connects delegates.
  /// </summary>
  internal DataWriterListener(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DataWriterListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws when nothing is owned. Otherwise it clears ownership before Dispose, so the native
  /// listener survives, and returns its pointer.
  /// </summary>
  internal static HandleRef swigRelease(DataWriterListener obj) {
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
  /// Runs Dispose(false) only for objects that were never disposed, because Dispose() suppresses
  /// finalization.
  /// </summary>
  ~DataWriterListener() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Virtual so that subclasses can release their own resources. The lock and the zeroed handle
  /// make native deletion happen at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataWriterListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The native listener must exist before SwigDirectorConnect runs, because the delegates are
  /// registered against its handle.
  /// </summary>
  public DataWriterListener() : this(fastddsPINVOKE.new_DataWriterListener(), true) {
    SwigDirectorConnect();
  }

  public virtual void on_publication_matched(DataWriter writer, PublicationMatchedStatus info) {
    // An override calling base.on_publication_matched lands here. The explicit native variant then
    // runs the native base behaviour, instead of dispatching back to the override, which would
    // recurse. Without an override, the plain native call is made.
    if (SwigDerivedClassHasMethod("on_publication_matched", swigMethodTypes0))
      fastddsPINVOKE.DataWriterListener_on_publication_matchedSwigExplicitDataWriterListener(swigCPtr, DataWriter.getCPtr(writer), PublicationMatchedStatus.getCPtr(info));
    else
      fastddsPINVOKE.DataWriterListener_on_publication_matched(swigCPtr, DataWriter.getCPtr(writer), PublicationMatchedStatus.getCPtr(info));
    // The same pending-exception check follows every callback, so native errors surface in managed
    // code.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_offered_deadline_missed(DataWriter writer, DeadlineMissedStatus status) {
    if (SwigDerivedClassHasMethod("on_offered_deadline_missed", swigMethodTypes1))
      fastddsPINVOKE.DataWriterListener_on_offered_deadline_missedSwigExplicitDataWriterListener(swigCPtr, DataWriter.getCPtr(writer), DeadlineMissedStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataWriterListener_on_offered_deadline_missed(swigCPtr, DataWriter.getCPtr(writer), DeadlineMissedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_offered_incompatible_qos(DataWriter writer, IncompatibleQosStatus status) {
    if (SwigDerivedClassHasMethod("on_offered_incompatible_qos", swigMethodTypes2))
      fastddsPINVOKE.DataWriterListener_on_offered_incompatible_qosSwigExplicitDataWriterListener(swigCPtr, DataWriter.getCPtr(writer), IncompatibleQosStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataWriterListener_on_offered_incompatible_qos(swigCPtr, DataWriter.getCPtr(writer), IncompatibleQosStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_liveliness_lost(DataWriter writer, BaseStatus status) {
    if (SwigDerivedClassHasMethod("on_liveliness_lost", swigMethodTypes3))
      fastddsPINVOKE.DataWriterListener_on_liveliness_lostSwigExplicitDataWriterListener(swigCPtr, DataWriter.getCPtr(writer), BaseStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataWriterListener_on_liveliness_lost(swigCPtr, DataWriter.getCPtr(writer), BaseStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_unacknowledged_sample_removed(DataWriter writer, InstanceHandle_t instance) {
    if (SwigDerivedClassHasMethod("on_unacknowledged_sample_removed", swigMethodTypes4))
      fastddsPINVOKE.DataWriterListener_on_unacknowledged_sample_removedSwigExplicitDataWriterListener(swigCPtr, DataWriter.getCPtr(writer), InstanceHandle_t.getCPtr(instance));
    else
      fastddsPINVOKE.DataWriterListener_on_unacknowledged_sample_removed(swigCPtr, DataWriter.getCPtr(writer), InstanceHandle_t.getCPtr(instance));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Only callbacks overridden by the runtime type get a delegate; the others remain null when
  /// passed to director_connect. The delegates are stored in fields so they stay reachable and the
  /// garbage collector does not reclaim them while native code can call them.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_publication_matched", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateDataWriterListener_0(SwigDirectorMethodon_publication_matched);
    if (SwigDerivedClassHasMethod("on_offered_deadline_missed", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateDataWriterListener_1(SwigDirectorMethodon_offered_deadline_missed);
    if (SwigDerivedClassHasMethod("on_offered_incompatible_qos", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateDataWriterListener_2(SwigDirectorMethodon_offered_incompatible_qos);
    if (SwigDerivedClassHasMethod("on_liveliness_lost", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateDataWriterListener_3(SwigDirectorMethodon_liveliness_lost);
    if (SwigDerivedClassHasMethod("on_unacknowledged_sample_removed", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateDataWriterListener_4(SwigDirectorMethodon_unacknowledged_sample_removed);
    fastddsPINVOKE.DataWriterListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4);
  }

  /// <summary>
  /// A method counts as overridden when it has the given name and exactly the given parameter
  /// types, is virtual, is declared in a subclass of DataWriterListener, and has its base
  /// definition declared elsewhere. For example, MyListener overriding
  /// on_liveliness_lost(DataWriter, BaseStatus) has DeclaringType MyListener and a base definition
  /// in DataWriterListener, so it matches. A new virtual method with the same signature is its own
  /// base definition, so it does not match.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo[] candidates = this.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    foreach (System.Reflection.MethodInfo candidate in candidates) {
      if (candidate.DeclaringType == null || candidate.Name != methodName)
        continue;
      System.Reflection.ParameterInfo[] parameters = candidate.GetParameters();
      if (parameters.Length != methodTypes.Length)
        continue;
      bool sameSignature = true;
      for (int index = 0; index < parameters.Length; index++) {
        if (parameters[index].ParameterType != methodTypes[index]) {
          sameSignature = false;
          break;
        }
      }
      if (sameSignature && candidate.IsVirtual && candidate.DeclaringType.IsSubclassOf(typeof(DataWriterListener)) && (candidate.DeclaringType != candidate.GetBaseDefinition().DeclaringType))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Native code calls this method. A zero writer pointer becomes null; otherwise both arguments
  /// are wrapped without ownership, so the wrappers delete nothing native.
  /// </summary>
  private void SwigDirectorMethodon_publication_matched(IntPtr writer, IntPtr info) {
    on_publication_matched((writer == IntPtr.Zero) ? null : new DataWriter(writer, false), new PublicationMatchedStatus(info, false));
  }

  private void SwigDirectorMethodon_offered_deadline_missed(IntPtr writer, IntPtr status) {
    on_offered_deadline_missed((writer == IntPtr.Zero) ? null : new DataWriter(writer, false), new DeadlineMissedStatus(status, false));
  }

  private void SwigDirectorMethodon_offered_incompatible_qos(IntPtr writer, IntPtr status) {
    on_offered_incompatible_qos((writer == IntPtr.Zero) ? null : new DataWriter(writer, false), new IncompatibleQosStatus(status, false));
  }

  private void SwigDirectorMethodon_liveliness_lost(IntPtr writer, IntPtr status) {
    on_liveliness_lost((writer == IntPtr.Zero) ? null : new DataWriter(writer, false), new BaseStatus(status, false));
  }

  private void SwigDirectorMethodon_unacknowledged_sample_removed(IntPtr writer, IntPtr instance) {
    on_unacknowledged_sample_removed((writer == IntPtr.Zero) ? null : new DataWriter(writer, false), new InstanceHandle_t(instance, false));
  }

  /// <summary>
  /// Each delegate signature is what native code calls, with the raw writer pointer followed by the
  /// raw event data pointer.
  /// </summary>
  public delegate void SwigDelegateDataWriterListener_0(IntPtr writer, IntPtr info);
  public delegate void SwigDelegateDataWriterListener_1(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDataWriterListener_2(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDataWriterListener_3(IntPtr writer, IntPtr status);
  public delegate void SwigDelegateDataWriterListener_4(IntPtr writer, IntPtr instance);

  private SwigDelegateDataWriterListener_0 swigDelegate0;
  private SwigDelegateDataWriterListener_1 swigDelegate1;
  private SwigDelegateDataWriterListener_2 swigDelegate2;
  private SwigDelegateDataWriterListener_3 swigDelegate3;
  private SwigDelegateDataWriterListener_4 swigDelegate4;

  /// <summary>
  /// The parameter lists the reflection check compares against, index-matched to swigDelegate0
  /// through swigDelegate4 and to the callbacks in declaration order.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(DataWriter), typeof(PublicationMatchedStatus) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(DataWriter), typeof(DeadlineMissedStatus) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(DataWriter), typeof(IncompatibleQosStatus) };
  private static Type[] swigMethodTypes3 = new Type[] { typeof(DataWriter), typeof(BaseStatus) };
  private static Type[] swigMethodTypes4 = new Type[] { typeof(DataWriter), typeof(InstanceHandle_t) };
}

}
