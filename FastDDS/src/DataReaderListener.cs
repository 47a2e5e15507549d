/*
 * Connects a native data reader listener to managed code in both directions. The public
 * constructor creates a native listener that this wrapper owns. SwigDirectorConnect then uses
 * reflection to find which of the seven on_* callbacks a subclass overrides, and hands native code
 * a delegate only for those. When native code fires an event, the matching SwigDirectorMethod*
 * wraps the raw pointers in non-owning managed objects and calls the virtual on_* method, so the
 * subclass override runs. Dispose and the finalizer share one release path, guarded by the handle.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class DataReaderListener : global::System.IDisposable {
  /// <summary>
  /// Native pointer paired with this wrapper; HandleRef keeps the wrapper from being collected
  /// while a P/Invoke call is using the pointer. It is zeroed by Dispose.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. Dispose clears it before deleting, and
  /// swigRelease clears it to hand ownership to someone else.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing pointer without registering callbacks, because only the public constructor
  /// calls SwigDirectorConnect.
  /// </summary>
  internal DataReaderListener(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null listener maps to a zero handle, so callers can pass null to native code without
  /// checking first.
  /// </summary>
  internal static HandleRef getCPtr(DataReaderListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native object to the caller. The flag is cleared first, so the
  /// following Dispose only zeroes this wrapper's handle and deletes nothing; the original handle
  /// is returned. Throws if the wrapper never owned the memory.
  /// </summary>
  internal static HandleRef swigRelease(DataReaderListener obj) {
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
  /// Runs only when Dispose was never called, since Dispose suppresses finalization.
  /// </summary>
  ~DataReaderListener() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The disposing and finalizer paths do the same work. The lock serialises concurrent calls. Once
  /// the handle is zeroed, later calls find IntPtr.Zero and return, so the native object is deleted
  /// at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataReaderListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The native object must exist before SwigDirectorConnect runs, because that method passes
  /// swigCPtr to native code.
  /// </summary>
  public DataReaderListener() : this(fastddsPINVOKE.new_DataReaderListener(), true) {
    SwigDirectorConnect();
  }

  public virtual void on_data_available(DataReader reader) {
    // When a subclass overrides this method, virtual dispatch means this body is reached only
    // through a base call. In that case it takes the Explicit entry point; a plain
    // DataReaderListener takes the other one.
    if (SwigDerivedClassHasMethod("on_data_available", swigMethodTypes0))
      fastddsPINVOKE.DataReaderListener_on_data_availableSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader));
    else
      fastddsPINVOKE.DataReaderListener_on_data_available(swigCPtr, DataReader.getCPtr(reader));
  }

  public virtual void on_subscription_matched(DataReader reader, SubscriptionMatchedStatus info) {
    if (SwigDerivedClassHasMethod("on_subscription_matched", swigMethodTypes1))
      fastddsPINVOKE.DataReaderListener_on_subscription_matchedSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), SubscriptionMatchedStatus.getCPtr(info));
    else
      fastddsPINVOKE.DataReaderListener_on_subscription_matched(swigCPtr, DataReader.getCPtr(reader), SubscriptionMatchedStatus.getCPtr(info));
    // Rethrows on the managed side any exception that was recorded while the native call ran.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_requested_deadline_missed(DataReader reader, DeadlineMissedStatus status) {
    if (SwigDerivedClassHasMethod("on_requested_deadline_missed", swigMethodTypes2))
      fastddsPINVOKE.DataReaderListener_on_requested_deadline_missedSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), DeadlineMissedStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataReaderListener_on_requested_deadline_missed(swigCPtr, DataReader.getCPtr(reader), DeadlineMissedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_liveliness_changed(DataReader reader, LivelinessChangedStatus status) {
    if (SwigDerivedClassHasMethod("on_liveliness_changed", swigMethodTypes3))
      fastddsPINVOKE.DataReaderListener_on_liveliness_changedSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), LivelinessChangedStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataReaderListener_on_liveliness_changed(swigCPtr, DataReader.getCPtr(reader), LivelinessChangedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_sample_rejected(DataReader reader, SampleRejectedStatus status) {
    if (SwigDerivedClassHasMethod("on_sample_rejected", swigMethodTypes4))
      fastddsPINVOKE.DataReaderListener_on_sample_rejectedSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), SampleRejectedStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataReaderListener_on_sample_rejected(swigCPtr, DataReader.getCPtr(reader), SampleRejectedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_requested_incompatible_qos(DataReader reader, IncompatibleQosStatus status) {
    if (SwigDerivedClassHasMethod("on_requested_incompatible_qos", swigMethodTypes5))
      fastddsPINVOKE.DataReaderListener_on_requested_incompatible_qosSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), IncompatibleQosStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataReaderListener_on_requested_incompatible_qos(swigCPtr, DataReader.getCPtr(reader), IncompatibleQosStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void on_sample_lost(DataReader reader, BaseStatus status) {
    if (SwigDerivedClassHasMethod("on_sample_lost", swigMethodTypes6))
      fastddsPINVOKE.DataReaderListener_on_sample_lostSwigExplicitDataReaderListener(swigCPtr, DataReader.getCPtr(reader), BaseStatus.getCPtr(status));
    else
      fastddsPINVOKE.DataReaderListener_on_sample_lost(swigCPtr, DataReader.getCPtr(reader), BaseStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// There is one delegate type per callback, each taking raw native pointers. Type _0 takes only
  /// the reader; the others also take a status pointer.
  /// </summary>
  public delegate void SwigDelegateDataReaderListener_0(IntPtr reader);
  public delegate void SwigDelegateDataReaderListener_1(IntPtr reader, IntPtr info);
  public delegate void SwigDelegateDataReaderListener_2(IntPtr reader, IntPtr status);
  public delegate void SwigDelegateDataReaderListener_3(IntPtr reader, IntPtr status);
  public delegate void SwigDelegateDataReaderListener_4(IntPtr reader, IntPtr status);
  public delegate void SwigDelegateDataReaderListener_5(IntPtr reader, IntPtr status);
  public delegate void SwigDelegateDataReaderListener_6(IntPtr reader, IntPtr status);

  /// <summary>
  /// Held in fields so each delegate given to native code stays reachable for as long as this
  /// listener. A delegate referenced only from native code could be collected. A null field means
  /// the callback is not overridden.
  /// </summary>
  private SwigDelegateDataReaderListener_0 swigDelegate0;
  private SwigDelegateDataReaderListener_1 swigDelegate1;
  private SwigDelegateDataReaderListener_2 swigDelegate2;
  private SwigDelegateDataReaderListener_3 swigDelegate3;
  private SwigDelegateDataReaderListener_4 swigDelegate4;
  private SwigDelegateDataReaderListener_5 swigDelegate5;
  private SwigDelegateDataReaderListener_6 swigDelegate6;

  /// <summary>
  /// Example: a subclass overriding on_data_available and on_sample_lost sets swigDelegate0 and
  /// swigDelegate6. The other five stay null, and all seven are passed in the fixed order 0 to 6.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_data_available", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateDataReaderListener_0(SwigDirectorMethodon_data_available);
    if (SwigDerivedClassHasMethod("on_subscription_matched", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateDataReaderListener_1(SwigDirectorMethodon_subscription_matched);
    if (SwigDerivedClassHasMethod("on_requested_deadline_missed", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateDataReaderListener_2(SwigDirectorMethodon_requested_deadline_missed);
    if (SwigDerivedClassHasMethod("on_liveliness_changed", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateDataReaderListener_3(SwigDirectorMethodon_liveliness_changed);
    if (SwigDerivedClassHasMethod("on_sample_rejected", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateDataReaderListener_4(SwigDirectorMethodon_sample_rejected);
    if (SwigDerivedClassHasMethod("on_requested_incompatible_qos", swigMethodTypes5))
      swigDelegate5 = new SwigDelegateDataReaderListener_5(SwigDirectorMethodon_requested_incompatible_qos);
    if (SwigDerivedClassHasMethod("on_sample_lost", swigMethodTypes6))
      swigDelegate6 = new SwigDelegateDataReaderListener_6(SwigDirectorMethodon_sample_lost);
    fastddsPINVOKE.DataReaderListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5, swigDelegate6);
  }

  /// <summary>
  /// Scans every public and non-public instance method of the runtime type for one with this name
  /// and exactly these parameter types. It accepts a match only if the method is virtual, declared
  /// in a subclass, and declared in a different type from its base definition. Example: MyListener
  /// overriding on_sample_lost gives true. On a plain DataReaderListener the declaring type is not
  /// a subclass of itself, so the result is false.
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
        // Uses exact type equality, so a parameter of a derived or base type does not match.
        if (parameters[i].ParameterType != methodTypes[i]) {
          parametersMatch = false;
          break;
        }
      }
      if (!parametersMatch)
        continue;
      if (methodInfo.IsVirtual && methodInfo.DeclaringType.IsSubclassOf(typeof(DataReaderListener)) &&
          methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType)
        return true;
    }
    return false;
  }

  private void SwigDirectorMethodon_data_available(IntPtr reader) {
    // Called from native code. A zero reader becomes null; any other reader gets a non-owning
    // wrapper, so disposing it never deletes the native reader.
    on_data_available((reader == IntPtr.Zero) ? null : new DataReader(reader, false));
  }

  private void SwigDirectorMethodon_subscription_matched(IntPtr reader, IntPtr info) {
    // The status pointer is wrapped as given, also without ownership and without the zero check
    // applied to reader.
    on_subscription_matched((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new SubscriptionMatchedStatus(info, false));
  }

  private void SwigDirectorMethodon_requested_deadline_missed(IntPtr reader, IntPtr status) {
    on_requested_deadline_missed((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new DeadlineMissedStatus(status, false));
  }

  private void SwigDirectorMethodon_liveliness_changed(IntPtr reader, IntPtr status) {
    on_liveliness_changed((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new LivelinessChangedStatus(status, false));
  }

  private void SwigDirectorMethodon_sample_rejected(IntPtr reader, IntPtr status) {
    on_sample_rejected((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new SampleRejectedStatus(status, false));
  }

  private void SwigDirectorMethodon_requested_incompatible_qos(IntPtr reader, IntPtr status) {
    on_requested_incompatible_qos((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new IncompatibleQosStatus(status, false));
  }

  private void SwigDirectorMethodon_sample_lost(IntPtr reader, IntPtr status) {
    on_sample_lost((reader == IntPtr.Zero) ? null : new DataReader(reader, false), new BaseStatus(status, false));
  }

  /// <summary>
  /// Signatures used for exact matching. Index N pairs with swigDelegateN and with the on_* method
  /// that checks swigMethodTypesN.
  /// </summary>
  private static global::System.Type[] swigMethodTypes0 = new global::System.Type[] { typeof(DataReader) };
  private static global::System.Type[] swigMethodTypes1 = new global::System.Type[] { typeof(DataReader), typeof(SubscriptionMatchedStatus) };
  private static global::System.Type[] swigMethodTypes2 = new global::System.Type[] { typeof(DataReader), typeof(DeadlineMissedStatus) };
  private static global::System.Type[] swigMethodTypes3 = new global::System.Type[] { typeof(DataReader), typeof(LivelinessChangedStatus) };
  private static global::System.Type[] swigMethodTypes4 = new global::System.Type[] { typeof(DataReader), typeof(SampleRejectedStatus) };
  private static global::System.Type[] swigMethodTypes5 = new global::System.Type[] { typeof(DataReader), typeof(IncompatibleQosStatus) };
  private static global::System.Type[] swigMethodTypes6 = new global::System.Type[] { typeof(DataReader), typeof(BaseStatus) };
}

}
