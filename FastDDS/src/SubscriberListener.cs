/*
 * Lets managed subclasses receive callbacks from a native subscriber listener. The public
 * constructor creates and owns a native listener, then SwigDirectorConnect uses reflection to find
 * which callbacks the runtime type overrides. It builds delegates only for those, leaving the rest
 * null, and registers all eight with the native side. Each delegate target turns raw pointers back
 * into non-owning wrappers and calls the matching virtual method. Dispose deletes the native
 * listener when this wrapper owns it.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SubscriberListener : DataReaderListener {
  /// <summary>
  /// Raw native pointer for this type, separate from the upcast pointer held by DataReaderListener.
  /// </summary>
  private HandleRef swigCPtr;

  internal SubscriberListener(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.SubscriberListener_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null listener maps to a zero handle, which is how Subscriber.set_listener passes "no
  /// listener".
  /// </summary>
  internal static HandleRef getCPtr(SubscriberListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership out; it throws when the wrapper does not own its native object. Ownership
  /// is cleared before Dispose so that the native delete is skipped, and the saved handle is
  /// returned.
  /// </summary>
  internal static HandleRef swigRelease(SubscriberListener obj) {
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
  /// Unlike Subscriber, an owned native listener is deleted here, once, because ownership is
  /// cleared before the delete call.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_SubscriberListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Always owns the new native listener. Connecting after construction lets GetType report the
  /// derived class, so reflection sees its overrides.
  /// </summary>
  public SubscriberListener() : this(fastddsPINVOKE.new_SubscriberListener(), true) {
    SwigDirectorConnect();
  }

  public virtual void on_data_on_readers(Subscriber sub) {
    // With a derived override present, the ...Explicit... native entry point is called; otherwise
    // the plain entry point is used.
    if (SwigDerivedClassHasMethod("on_data_on_readers", swigMethodTypes7))
      fastddsPINVOKE.SubscriberListener_on_data_on_readersSwigExplicitSubscriberListener(swigCPtr, Subscriber.getCPtr(sub));
  else
      fastddsPINVOKE.SubscriberListener_on_data_on_readers(swigCPtr, Subscriber.getCPtr(sub));
  }

  /// <summary>
  /// Signatures match the native callbacks: raw pointers only, turned into wrappers by the
  /// SwigDirectorMethod targets.
  /// </summary>
  public delegate void SwigDelegateSubscriberListener_0(global::System.IntPtr reader);
  public delegate void SwigDelegateSubscriberListener_1(global::System.IntPtr reader, global::System.IntPtr info);
  public delegate void SwigDelegateSubscriberListener_2(global::System.IntPtr reader, global::System.IntPtr status);
  public delegate void SwigDelegateSubscriberListener_3(global::System.IntPtr reader, global::System.IntPtr status);
  public delegate void SwigDelegateSubscriberListener_4(global::System.IntPtr reader, global::System.IntPtr status);
  public delegate void SwigDelegateSubscriberListener_5(global::System.IntPtr reader, global::System.IntPtr status);
  public delegate void SwigDelegateSubscriberListener_6(global::System.IntPtr reader, global::System.IntPtr status);
  public delegate void SwigDelegateSubscriberListener_7(global::System.IntPtr sub);

  /// <summary>
  /// Delegates are stored in fields so the garbage collector keeps them alive while native code
  /// holds function pointers to them.
  /// </summary>
  private SwigDelegateSubscriberListener_0 swigDelegate0;
  private SwigDelegateSubscriberListener_1 swigDelegate1;
  private SwigDelegateSubscriberListener_2 swigDelegate2;
  private SwigDelegateSubscriberListener_3 swigDelegate3;
  private SwigDelegateSubscriberListener_4 swigDelegate4;
  private SwigDelegateSubscriberListener_5 swigDelegate5;
  private SwigDelegateSubscriberListener_6 swigDelegate6;
  private SwigDelegateSubscriberListener_7 swigDelegate7;

  /// <summary>
  /// Index n of each delegate lines up with swigMethodTypesn and with the order of arguments to
  /// director_connect. Callbacks that are not overridden stay null.
  /// </summary>
  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_data_available", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateSubscriberListener_0(SwigDirectorMethodon_data_available);
    if (SwigDerivedClassHasMethod("on_subscription_matched", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateSubscriberListener_1(SwigDirectorMethodon_subscription_matched);
    if (SwigDerivedClassHasMethod("on_requested_deadline_missed", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateSubscriberListener_2(SwigDirectorMethodon_requested_deadline_missed);
    if (SwigDerivedClassHasMethod("on_liveliness_changed", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateSubscriberListener_3(SwigDirectorMethodon_liveliness_changed);
    if (SwigDerivedClassHasMethod("on_sample_rejected", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateSubscriberListener_4(SwigDirectorMethodon_sample_rejected);
    if (SwigDerivedClassHasMethod("on_requested_incompatible_qos", swigMethodTypes5))
      swigDelegate5 = new SwigDelegateSubscriberListener_5(SwigDirectorMethodon_requested_incompatible_qos);
    if (SwigDerivedClassHasMethod("on_sample_lost", swigMethodTypes6))
      swigDelegate6 = new SwigDelegateSubscriberListener_6(SwigDirectorMethodon_sample_lost);
    if (SwigDerivedClassHasMethod("on_data_on_readers", swigMethodTypes7))
      swigDelegate7 = new SwigDelegateSubscriberListener_7(SwigDirectorMethodon_data_on_readers);
    fastddsPINVOKE.SubscriberListener_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4, swigDelegate5, swigDelegate6, swigDelegate7);
  }

  /// <summary>
  /// A method counts when its name, parameter count and exact parameter types match, it is virtual,
  /// its declaring type is a subclass of SubscriberListener, and it differs from its base
  /// definition's declaring type. For a plain SubscriberListener, IsSubclassOf on its own type is
  /// false, so every check returns false and all delegates stay null.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo[] methods = this.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    foreach (System.Reflection.MethodInfo method in methods) {
      if (method.DeclaringType == null || method.Name != methodName)
        continue;
      System.Reflection.ParameterInfo[] parameters = method.GetParameters();
      if (parameters.Length != methodTypes.Length)
        continue;
      bool parametersMatch = true;
      for (int i = 0; i < parameters.Length; i++) {
        // The types must be identical; a parameter of a derived or base type does not match.
        if (parameters[i].ParameterType != methodTypes[i]) {
          parametersMatch = false;
          break;
        }
      }
      if (!parametersMatch)
        continue;
      // A method hidden with new is its own base definition, so the last test rejects it.
      if (method.IsVirtual && method.DeclaringType.IsSubclassOf(typeof(SubscriberListener)) &&
          method.DeclaringType != method.GetBaseDefinition().DeclaringType)
        return true;
    }
    return false;
  }

  private void SwigDirectorMethodon_data_available(global::System.IntPtr reader) {
    // A zero reader pointer becomes null. Wrappers are non-owning, so the callback must not
    // dispose the reader to free it.
    on_data_available((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false));
  }

  private void SwigDirectorMethodon_subscription_matched(global::System.IntPtr reader, global::System.IntPtr info) {
    // The status pointer is wrapped without a zero check, unlike the reader pointer.
    on_subscription_matched((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new SubscriptionMatchedStatus(info, false));
  }

  private void SwigDirectorMethodon_requested_deadline_missed(global::System.IntPtr reader, global::System.IntPtr status) {
    on_requested_deadline_missed((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new DeadlineMissedStatus(status, false));
  }

  private void SwigDirectorMethodon_liveliness_changed(global::System.IntPtr reader, global::System.IntPtr status) {
    on_liveliness_changed((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new LivelinessChangedStatus(status, false));
  }

  private void SwigDirectorMethodon_sample_rejected(global::System.IntPtr reader, global::System.IntPtr status) {
    on_sample_rejected((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new SampleRejectedStatus(status, false));
  }

  private void SwigDirectorMethodon_requested_incompatible_qos(global::System.IntPtr reader, global::System.IntPtr status) {
    on_requested_incompatible_qos((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new IncompatibleQosStatus(status, false));
  }

  private void SwigDirectorMethodon_sample_lost(global::System.IntPtr reader, global::System.IntPtr status) {
    on_sample_lost((reader == global::System.IntPtr.Zero) ? null : new DataReader(reader, false), new BaseStatus(status, false));
  }

  private void SwigDirectorMethodon_data_on_readers(global::System.IntPtr sub) {
    // Builds a non-owning Subscriber, so disposing it inside the callback does not reach its
    // owned-memory branch.
    on_data_on_readers((sub == global::System.IntPtr.Zero) ? null : new Subscriber(sub, false));
  }

  /// <summary>
  /// Parameter type lists that SwigDerivedClassHasMethod compares against, one per callback, in
  /// delegate index order.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[]{ typeof(DataReader) };
  private static Type[] swigMethodTypes1 = new Type[]{ typeof(DataReader), typeof(SubscriptionMatchedStatus) };
  private static Type[] swigMethodTypes2 = new Type[]{ typeof(DataReader), typeof(DeadlineMissedStatus) };
  private static Type[] swigMethodTypes3 = new Type[]{ typeof(DataReader), typeof(LivelinessChangedStatus) };
  private static Type[] swigMethodTypes4 = new Type[]{ typeof(DataReader), typeof(SampleRejectedStatus) };
  private static Type[] swigMethodTypes5 = new Type[]{ typeof(DataReader), typeof(IncompatibleQosStatus) };
  private static Type[] swigMethodTypes6 = new Type[]{ typeof(DataReader), typeof(BaseStatus) };
  private static Type[] swigMethodTypes7 = new Type[]{ typeof(Subscriber) };
}

}
