/*
 * Wraps a native resource-limited byte vector held behind an IntPtr, sending each operation to a
 * matching fastddsPINVOKE entry point along with the stored handle. Construction records the
 * handle and whether this wrapper owns the native object. Dispose, the finalizer and swigRelease
 * all go through that ownership flag, which is cleared before the native delete, so the delete
 * runs at most once. Calls that can raise a native error check SWIGPendingException right after
 * the native call and rethrow it in C#. Iterators, sizes and raw pointers come back as opaque
 * wrapper objects rather than .NET values, so positions and counts must come from this class's own
 * methods.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class OctetResourceLimitedVector : IDisposable {
  /// <summary>
  /// True while this wrapper must delete the native object. It is cleared before the delete and on
  /// release, so the delete is never repeated.
  /// </summary>
  protected bool swigCMemOwn;
  /// <summary>
  /// Native address paired with this object, and HandleRef keeps the wrapper reachable during each
  /// native call. After disposal it is reset to a zero handle, which turns later Dispose calls into
  /// no-ops.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// Adopts an existing native pointer. When cMemoryOwn is false, something else frees the object
  /// and Dispose only forgets the handle.
  /// </summary>
  internal OctetResourceLimitedVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Supplies the handle for native calls. A null wrapper maps to a zero handle instead of
  /// throwing.
  /// </summary>
  internal static HandleRef getCPtr(OctetResourceLimitedVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership of the native object to the caller. It throws ApplicationException if this
  /// wrapper does not own the object. Otherwise it clears the flag before calling Dispose, so
  /// Dispose only zeroes the handle and skips the delete, and it returns the handle captured
  /// beforehand. A null input yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(OctetResourceLimitedVector obj) {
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

  ~OctetResourceLimitedVector() {
    // The finalizer passes false, but the release logic below does not depend on that argument.
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After explicit cleanup the finalizer has nothing left to do, so it is suppressed.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Locking on the instance serializes this with other Dispose calls, including the one made
    // from swigRelease. The zero-handle check makes a second call do nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_OctetResourceLimitedVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Builds and owns a native container from cfg and alloc. A native error during construction is
  /// thrown here as the pending exception, after the wrapper already holds the returned handle.
  /// </summary>
  public OctetResourceLimitedVector(ResourceLimitedContainerConfig cfg, SWIGTYPE_p_std__allocatorT_unsigned_char_t alloc) : this(fastddsPINVOKE.new_OctetResourceLimitedVector__SWIG_0(ResourceLimitedContainerConfig.getCPtr(cfg), SWIGTYPE_p_std__allocatorT_unsigned_char_t.getCPtr(alloc)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public OctetResourceLimitedVector(ResourceLimitedContainerConfig cfg) : this(fastddsPINVOKE.new_OctetResourceLimitedVector__SWIG_1(ResourceLimitedContainerConfig.getCPtr(cfg)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Unlike the other constructors, this one does not check for a pending native exception.
  /// </summary>
  public OctetResourceLimitedVector() : this(fastddsPINVOKE.new_OctetResourceLimitedVector__SWIG_2(), true) {
  }

  /// <summary>
  /// Copies other into a new native vector owned by this wrapper. A null other is passed as a zero
  /// handle.
  /// </summary>
  public OctetResourceLimitedVector(OctetResourceLimitedVector other) : this(fastddsPINVOKE.new_OctetResourceLimitedVector__SWIG_3(OctetResourceLimitedVector.getCPtr(other)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Inserts value before pos and returns the native iterator wrapped as owned. Any native error is
  /// rethrown after the call.
  /// </summary>
  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator insert(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator pos, byte value) {
    SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator(fastddsPINVOKE.OctetResourceLimitedVector_insert__SWIG_0(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator.getCPtr(pos), value), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator insert(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator pos, SWIGTYPE_p_unsigned_char value) {
    // Here pos is only borrowed through getCPtr, while value is passed through its wrapper type's
    // swigRelease instead.
    SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator(fastddsPINVOKE.OctetResourceLimitedVector_insert__SWIG_1(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator.getCPtr(pos), SWIGTYPE_p_unsigned_char.swigRelease(value)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool remove(byte val) {
    // Returns the native boolean directly, with no pending-exception check. contains below works
    // the same way.
    return fastddsPINVOKE.OctetResourceLimitedVector_remove(swigCPtr, val);
  }

  public bool contains(byte val) {
    return fastddsPINVOKE.OctetResourceLimitedVector_contains(swigCPtr, val);
  }

  /// <summary>
  /// n is an opaque size_type object, not an int, so the count must be an existing size_type object
  /// such as one returned by size().
  /// </summary>
  public void assign(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type n, byte val) {
    fastddsPINVOKE.OctetResourceLimitedVector_assign(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type.getCPtr(n), val);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator begin() {
    // Each call wraps a fresh native iterator owned by the returned object. begin and cbegin, like
    // end and cend, both return the const iterator type.
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator(fastddsPINVOKE.OctetResourceLimitedVector_begin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator cbegin() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator(fastddsPINVOKE.OctetResourceLimitedVector_cbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator end() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator(fastddsPINVOKE.OctetResourceLimitedVector_end(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator cend() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator(fastddsPINVOKE.OctetResourceLimitedVector_cend(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator rbegin() {
    // The reverse variants follow the same pattern and return owned const reverse iterators.
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator(fastddsPINVOKE.OctetResourceLimitedVector_rbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator crbegin() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator(fastddsPINVOKE.OctetResourceLimitedVector_crbegin(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator rend() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator(fastddsPINVOKE.OctetResourceLimitedVector_rend(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator crend() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_reverse_iterator(fastddsPINVOKE.OctetResourceLimitedVector_crend(swigCPtr), true);
  }

  public bool empty() {
    return fastddsPINVOKE.OctetResourceLimitedVector_empty(swigCPtr);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type size() {
    // size, capacity and max_size return owned opaque size_type objects, not numbers. __len__
    // gives the length as a uint instead.
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type(fastddsPINVOKE.OctetResourceLimitedVector_size(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type capacity() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type(fastddsPINVOKE.OctetResourceLimitedVector_capacity(swigCPtr), true);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type max_size() {
    return new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type(fastddsPINVOKE.OctetResourceLimitedVector_max_size(swigCPtr), true);
  }

  public void clear() {
    fastddsPINVOKE.OctetResourceLimitedVector_clear(swigCPtr);
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator erase(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator pos) {
    // Erases the element at pos and returns the native iterator wrapped as owned. Any native error
    // is rethrown.
    SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator(fastddsPINVOKE.OctetResourceLimitedVector_erase__SWIG_0(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator.getCPtr(pos)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator erase(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator first, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator last) {
    // Range form: first and last are both borrowed through getCPtr, and the result is handled as
    // in the single-position erase.
    SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator ret = new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__iterator(fastddsPINVOKE.OctetResourceLimitedVector_erase__SWIG_1(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator.getCPtr(first), SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__const_iterator.getCPtr(last)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void pop_back() {
    fastddsPINVOKE.OctetResourceLimitedVector_pop_back(swigCPtr);
  }

  public SWIGTYPE_p_unsigned_char data() {
    // Returns null when the native pointer is zero. Otherwise it returns a wrapper created with
    // ownership false, so that wrapper never claims the vector's buffer.
    IntPtr cPtr = fastddsPINVOKE.OctetResourceLimitedVector_data(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
  }

  public uint __len__() {
    return fastddsPINVOKE.OctetResourceLimitedVector___len__(swigCPtr);
  }

  public byte __getitem__(int i) {
    // Reads by int index. Any error the native side records for the call is rethrown here.
    byte ret = fastddsPINVOKE.OctetResourceLimitedVector___getitem__(swigCPtr, i);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer getitem(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type n) {
    // Returns the element's address as an owned opaque pointer wrapper, and n must be a size_type
    // object.
    SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer ret = new SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer(fastddsPINVOKE.OctetResourceLimitedVector_getitem(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type.getCPtr(n)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void setitem(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type n, byte v) {
    // Writes v at position n and rethrows any native error.
    fastddsPINVOKE.OctetResourceLimitedVector_setitem(swigCPtr, SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type.getCPtr(n), v);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void append(byte v) {
    // Adds v with no pending-exception check, unlike setitem.
    fastddsPINVOKE.OctetResourceLimitedVector_append(swigCPtr, v);
  }
}
}
