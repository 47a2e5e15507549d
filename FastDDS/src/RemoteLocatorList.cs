/*
 * Wraps a native list of remote unicast and multicast locators. It can be created empty, with
 * maximum counts for each kind, or as a copy of another list, and each of these constructors owns
 * the native object it gets. Locators are appended through the two add methods, and both lists are
 * exposed as Locator_tResourceLimitedVector wrappers built without ownership. The copy constructor
 * and the add methods check for a pending native exception afterwards and rethrow it.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class RemoteLocatorList : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal RemoteLocatorList(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(RemoteLocatorList obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(RemoteLocatorList obj) {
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

  ~RemoteLocatorList() {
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
          fastddsPINVOKE.delete_RemoteLocatorList(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public RemoteLocatorList() : this(fastddsPINVOKE.new_RemoteLocatorList__SWIG_0(), true) {
  }

  /// <summary>
  /// Both limits go to native code unchanged as unsigned counts. No check is made here.
  /// </summary>
  public RemoteLocatorList(uint max_unicast_locators, uint max_multicast_locators) : this(fastddsPINVOKE.new_RemoteLocatorList__SWIG_1(max_unicast_locators, max_multicast_locators), true) {
  }

  /// <summary>
  /// A null other is passed as a zero handle. The pending-exception check runs after the chained
  /// constructor call, so a failure raised in native code surfaces as a managed exception thrown
  /// from this constructor.
  /// </summary>
  public RemoteLocatorList(RemoteLocatorList other) : this(fastddsPINVOKE.new_RemoteLocatorList__SWIG_2(RemoteLocatorList.getCPtr(other)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Appends through native code, with a null locator sent as a zero handle. A pending native
  /// exception, if any, is rethrown after the call. add_multicast_locator below works the same way.
  /// </summary>
  public void add_unicast_locator(Locator_t locator) {
    fastddsPINVOKE.RemoteLocatorList_add_unicast_locator(swigCPtr, Locator_t.getCPtr(locator));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void add_multicast_locator(Locator_t locator) {
    fastddsPINVOKE.RemoteLocatorList_add_multicast_locator(swigCPtr, Locator_t.getCPtr(locator));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The setter replaces the native unicast vector from value's handle, with null sent as zero. The
  /// getter returns a fresh wrapper constructed without ownership, or null for a zero pointer.
  /// multicast below works the same way.
  /// </summary>
  public Locator_tResourceLimitedVector unicast {
    set {
      fastddsPINVOKE.RemoteLocatorList_unicast_set(swigCPtr, Locator_tResourceLimitedVector.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.RemoteLocatorList_unicast_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Locator_tResourceLimitedVector(cPtr, false);
    } 
  }

  public Locator_tResourceLimitedVector multicast {
    set {
      fastddsPINVOKE.RemoteLocatorList_multicast_set(swigCPtr, Locator_tResourceLimitedVector.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.RemoteLocatorList_multicast_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new Locator_tResourceLimitedVector(cPtr, false);
    } 
  }

}

}
