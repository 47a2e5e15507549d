/*
 * Wraps a native resource-limited container of locators, exposing construction, insertion,
 * removal, lookup, iteration and indexed access as fastddsPINVOKE calls on one stored handle.
 * Every method reads that shared handle, so after Dispose they all pass a zero handle to native
 * code. Iterators, sizes and element pointers come back as separate wrappers that own their native
 * pointers and need their own disposal, while data() returns a borrowed locator. Each constructor
 * and method that takes an argument checks for a pending native exception right after the call and
 * throws it in managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class Locator_tResourceLimitedVector : IDisposable {
  /// <summary>
  /// Shared by every method below; becomes a zero handle after Dispose.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Set by each public constructor and cleared by swigRelease or by the first owning Dispose, so
  /// the native delete runs at most once.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Used for pointers coming from native code. The HandleRef ties this wrapper to the pointer so
  /// the collector keeps the wrapper alive while a native call is using it.
  /// </summary>
  internal Locator_tResourceLimitedVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass this vector to native calls. A null argument becomes a zero handle
  /// instead of causing a NullReferenceException.
  /// </summary>
  internal static HandleRef getCPtr(Locator_tResourceLimitedVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers the native vector to a new owner. For example, a vector built with new() has
  /// swigCMemOwn true, so this returns its handle, leaves the native object alive and leaves the
  /// wrapper holding a zero handle; calling it again on that wrapper throws, because ownership is
  /// now false.
  /// </summary>
  internal static HandleRef swigRelease(Locator_tResourceLimitedVector obj) {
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
  ~Locator_tResourceLimitedVector() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock serialises concurrent Dispose calls so the check-and-clear below happens once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A second Dispose finds a zero handle and does nothing: the first call deletes the object
      // if owned and zeroes the handle, and the second skips everything.
      if (swigCPtr.Handle != IntPtr.Zero) {
        // Ownership is cleared before the delete call, so the flag never claims an object that has
        // already been deleted.
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_Locator_tResourceLimitedVector(swigCPtr);
        }
        // The handle is zeroed even when not owned, so a borrowed wrapper stops referring to
        // memory it never owned.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// getCPtr turns a null cfg or alloc into a zero pointer for the native constructor; the new
  /// vector is owned by this wrapper.
  /// </summary>
  public Locator_tResourceLimitedVector(ResourceLimitedContainerConfig cfg, SWIGTYPE_p_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t alloc) : this(fastddsPINVOKE.new_Locator_tResourceLimitedVector__SWIG_0(ResourceLimitedContainerConfig.getCPtr(cfg), SWIGTYPE_p_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t.getCPtr(alloc)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public Locator_tResourceLimitedVector(ResourceLimitedContainerConfig cfg) : this(fastddsPINVOKE.new_Locator_tResourceLimitedVector__SWIG_1(ResourceLimitedContainerConfig.getCPtr(cfg)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unlike the other constructors, this one has no pending-exception check after it.
  /// </summary>
  public Locator_tResourceLimitedVector() : this(fastddsPINVOKE.new_Locator_tResourceLimitedVector__SWIG_2(), true) {
  }

  /// <summary>
  /// Builds a new owned native vector from other; a null other is passed as a zero pointer.
  /// </summary>
  public Locator_tResourceLimitedVector(Locator_tResourceLimitedVector other) : this(fastddsPINVOKE.new_Locator_tResourceLimitedVector__SWIG_3(Locator_tResourceLimitedVector.getCPtr(other)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned iterator wrapper owns its native pointer and deletes it when disposed. pos is
  /// only passed by handle and stays owned by the caller.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator insert(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator pos, Locator_t value) {
    SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_insert__SWIG_0(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator.getCPtr(pos), Locator_t.getCPtr(value)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// remove and contains pass the locator by handle and return the native boolean unchanged.
  /// </summary>
  public bool remove(Locator_t val) {
    bool ret = fastddsPINVOKE.Locator_tResourceLimitedVector_remove(swigCPtr, Locator_t.getCPtr(val));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool contains(Locator_t val) {
    bool ret = fastddsPINVOKE.Locator_tResourceLimitedVector_contains(swigCPtr, Locator_t.getCPtr(val));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// n is a size_type wrapper, such as one returned by size(), and is passed by its handle.
  /// </summary>
  public void assign(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type n, Locator_t val) {
    fastddsPINVOKE.Locator_tResourceLimitedVector_assign(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type.getCPtr(n), Locator_t.getCPtr(val));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each of the eight iterator getters creates a fresh wrapper that owns the pointer it receives.
  /// Every call therefore needs its own Dispose, or leaves the cleanup to the finalizer.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator begin() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_begin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator cbegin() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_cbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator end() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_end(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator cend() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_cend(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator rbegin() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_rbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator crbegin() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_crbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator rend() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_rend(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator crend() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_crend(swigCPtr), true);
  }

  public bool empty() {
    bool ret = fastddsPINVOKE.Locator_tResourceLimitedVector_empty(swigCPtr);
    return ret;
  }

  /// <summary>
  /// size, capacity and max_size return owned size_type wrappers rather than numbers; __len__ is
  /// the member that returns a plain uint.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type size() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type(fastddsPINVOKE.Locator_tResourceLimitedVector_size(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type capacity() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type(fastddsPINVOKE.Locator_tResourceLimitedVector_capacity(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type max_size() {
    return new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type(fastddsPINVOKE.Locator_tResourceLimitedVector_max_size(swigCPtr), true);
  }

  public void clear() {
    fastddsPINVOKE.Locator_tResourceLimitedVector_clear(swigCPtr);
  }

  /// <summary>
  /// Both erase overloads, single position and range, return an owned iterator wrapper and rethrow
  /// any pending native exception.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator erase(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator pos) {
    SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_erase__SWIG_0(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator.getCPtr(pos)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator erase(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator first, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator last) {
    SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator(fastddsPINVOKE.Locator_tResourceLimitedVector_erase__SWIG_1(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator.getCPtr(first), SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator.getCPtr(last)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void pop_back() {
    fastddsPINVOKE.Locator_tResourceLimitedVector_pop_back(swigCPtr);
  }

  /// <summary>
  /// A zero pointer gives null. Otherwise the locator is wrapped with ownership false, so disposing
  /// it never deletes the element.
  /// </summary>
  public Locator_t data() {
    IntPtr cPtr = fastddsPINVOKE.Locator_tResourceLimitedVector_data(swigCPtr);
    Locator_t ret = (cPtr == IntPtr.Zero) ? null : new Locator_t(cPtr, false);
    return ret;
  }

  public uint __len__() {
    uint ret = fastddsPINVOKE.Locator_tResourceLimitedVector___len__(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Unlike data(), the locator returned here is created with ownership true, so disposing it calls
  /// delete_Locator_t on that pointer.
  /// </summary>
  public Locator_t __getitem__(int i) {
    Locator_t ret = new Locator_t(fastddsPINVOKE.Locator_tResourceLimitedVector___getitem__(swigCPtr, i), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes a size_type wrapper instead of an int and returns an owned pointer wrapper rather than a
  /// Locator_t.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer getitem(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type n) {
    SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer ret = new SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer(fastddsPINVOKE.Locator_tResourceLimitedVector_getitem(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type.getCPtr(n)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// setitem and append pass v by handle; the wrapper v stays owned by the caller.
  /// </summary>
  public void setitem(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type n, Locator_t v) {
    fastddsPINVOKE.Locator_tResourceLimitedVector_setitem(swigCPtr, SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type.getCPtr(n), Locator_t.getCPtr(v));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void append(Locator_t v) {
    fastddsPINVOKE.Locator_tResourceLimitedVector_append(swigCPtr, Locator_t.getCPtr(v));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
