/*
 * Lets C# code receive native inconsistent-topic callbacks by subclassing and overriding
 * on_inconsistent_topic. The public constructor creates the native listener, then connects a
 * delegate only when reflection shows that the runtime type overrides that method. Native code
 * then calls SwigDirectorMethodon_inconsistent_topic, which wraps the raw pointers and invokes the
 * override. A direct call to on_inconsistent_topic picks one of two native entries using the same
 * check.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TopicListener : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;
  /// <summary>
  /// Held in a field so the delegate handed to native code stays reachable for the listener's
  /// lifetime; it stays null when no override exists.
  /// </summary>
  private SwigDelegateTopicListener_0 swigDelegate0;

  internal TopicListener(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TopicListener obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TopicListener obj) {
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

  ~TopicListener() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TopicListener(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public TopicListener() : this(fastddsPINVOKE.new_TopicListener(), true) {
    // Must run after the native object exists, since it passes swigCPtr to native code.
    SwigDirectorConnect();
  }

  public virtual void on_inconsistent_topic(Topic topic, BaseStatus status) {
    if (SwigDerivedClassHasMethod("on_inconsistent_topic", swigMethodTypes0)) fastddsPINVOKE.TopicListener_on_inconsistent_topicSwigExplicitTopicListener(swigCPtr, Topic.getCPtr(topic), BaseStatus.getCPtr(status)); else fastddsPINVOKE.TopicListener_on_inconsistent_topic(swigCPtr, Topic.getCPtr(topic), BaseStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  private void SwigDirectorConnect() {
    if (SwigDerivedClassHasMethod("on_inconsistent_topic", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateTopicListener_0(SwigDirectorMethodon_inconsistent_topic);
    // swigDelegate0 is passed even when null, leaving native code without a managed callback for
    // this method.
    fastddsPINVOKE.TopicListener_director_connect(swigCPtr, swigDelegate0);
  }

  /// <summary>
  /// Scans public and non-public instance methods of the runtime type for one named methodName with
  /// exactly the given parameter types. A match counts only if it is virtual, declared in a
  /// subclass of TopicListener, and its base definition lies in another type. For a plain
  /// TopicListener the declaring type fails IsSubclassOf, so the result is false.
  /// </summary>
  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo[] methodInfos = this.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    foreach (System.Reflection.MethodInfo methodInfo in methodInfos) {
      if (methodInfo.DeclaringType == null)
        continue;
      if (methodInfo.Name != methodName)
        continue;
      System.Reflection.ParameterInfo[] parameters = methodInfo.GetParameters();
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
      if (methodInfo.IsVirtual && methodInfo.DeclaringType.IsSubclassOf(typeof(TopicListener)) && methodInfo.DeclaringType != methodInfo.GetBaseDefinition().DeclaringType)
        return true;
    }
    return false;
  }

  private void SwigDirectorMethodon_inconsistent_topic(IntPtr topic, IntPtr status) {
    // The topic is wrapped without ownership, but the status wrapper is marked owning, so
    // disposing or finalizing it deletes the native status.
    on_inconsistent_topic((topic == IntPtr.Zero ? null : new Topic(topic, false)), new BaseStatus(status, true));
  }


  public delegate void SwigDelegateTopicListener_0(IntPtr topic, IntPtr status);

  /// <summary>
  /// Parameter types used to recognize an override of on_inconsistent_topic.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(Topic), typeof(BaseStatus) };
}

}
