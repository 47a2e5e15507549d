/*
 * Wraps a native list of string key and value properties, together with its own iterator types.
 * Constructors build it empty, with a size, with an id and length, or as a copy of another list.
 * push_back appends a pair, two strings, or two byte buffers with their sizes, and set_property
 * takes an iterator position and a new pair. begin and end give mutable iterators and const_begin
 * and const_end read-only ones, each a new wrapper that owns a native iterator. size, max_size and
 * set_max_size report or set limits on the list's length.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParameterPropertyList_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterPropertyList_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterPropertyList_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterPropertyList_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterPropertyList_t obj) {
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

  protected override void Dispose(bool disposing) {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParameterPropertyList_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public ParameterPropertyList_t() : this(fastddsPINVOKE.new_ParameterPropertyList_t__SWIG_0(), true) {
  }

  public ParameterPropertyList_t(uint size) : this(fastddsPINVOKE.new_ParameterPropertyList_t__SWIG_1(size), true) {
  }

  public ParameterPropertyList_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterPropertyList_t__SWIG_2((ushort)pid, in_length), true) {
  }

  /// <summary>
  /// A null source passes a zero pointer; any error the native side records is rethrown here as a
  /// .NET exception.
  /// </summary>
  public ParameterPropertyList_t(ParameterPropertyList_t parameter_properties) : this(fastddsPINVOKE.new_ParameterPropertyList_t__SWIG_3(ParameterPropertyList_t.getCPtr(parameter_properties)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ParameterPropertyList_t_iterator begin() {
    // Each call allocates a new native iterator owned by the returned wrapper, so begin and end
    // are separate objects that must each be disposed to free them.
    return new ParameterPropertyList_t_iterator(fastddsPINVOKE.ParameterPropertyList_t_begin(swigCPtr), true);
  }

  public ParameterPropertyList_t_iterator end() {
    return new ParameterPropertyList_t_iterator(fastddsPINVOKE.ParameterPropertyList_t_end(swigCPtr), true);
  }

  public ParameterPropertyList_t_const_iterator const_begin() {
    return new ParameterPropertyList_t_const_iterator(fastddsPINVOKE.ParameterPropertyList_t_const_begin(swigCPtr), true);
  }

  public ParameterPropertyList_t_const_iterator const_end() {
    return new ParameterPropertyList_t_const_iterator(fastddsPINVOKE.ParameterPropertyList_t_const_end(swigCPtr), true);
  }

  public bool push_back(SWIGTYPE_p_std__pairT_std__string_std__string_t p) {
    bool ret = fastddsPINVOKE.ParameterPropertyList_t_push_back__SWIG_0(swigCPtr, SWIGTYPE_p_std__pairT_std__string_std__string_t.getCPtr(p));
    // A pending exception set by the native call is thrown before the result is returned, so ret
    // is never seen on failure.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool push_back(string key, string value) {
    bool ret = fastddsPINVOKE.ParameterPropertyList_t_push_back__SWIG_1(swigCPtr, key, value);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Each buffer is passed with its own length; unlike the other overloads, no pending native
  /// exception is checked.
  /// </summary>
  public bool push_back(SWIGTYPE_p_unsigned_char str1, uint str1_size, SWIGTYPE_p_unsigned_char str2, uint str2_size) {
    bool ret = fastddsPINVOKE.ParameterPropertyList_t_push_back__SWIG_2(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(str1), str1_size, SWIGTYPE_p_unsigned_char.getCPtr(str2), str2_size);
    return ret;
  }

  /// <summary>
  /// Returns the native result; a null iterator or pair passes a zero pointer.
  /// </summary>
  public bool set_property(ParameterPropertyList_t_iterator pos, SWIGTYPE_p_std__pairT_std__string_std__string_t new_value) {
    bool ret = fastddsPINVOKE.ParameterPropertyList_t_set_property(swigCPtr, ParameterPropertyList_t_iterator.getCPtr(pos), SWIGTYPE_p_std__pairT_std__string_std__string_t.getCPtr(new_value));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void clear() {
    // clear is forwarded directly and does not dispose any iterator wrappers already handed out.
    fastddsPINVOKE.ParameterPropertyList_t_clear(swigCPtr);
  }

  public uint size() {
    uint ret = fastddsPINVOKE.ParameterPropertyList_t_size(swigCPtr);
    return ret;
  }

  public void set_max_size(uint size) {
    fastddsPINVOKE.ParameterPropertyList_t_set_max_size(swigCPtr, size);
  }

  public uint max_size() {
    uint ret = fastddsPINVOKE.ParameterPropertyList_t_max_size(swigCPtr);
    return ret;
  }

}

}
