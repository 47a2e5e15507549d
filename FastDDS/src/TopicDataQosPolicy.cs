/*
 * Wraps a native topic-data QoS policy that derives from GenericDataQosPolicy. It adds
 * constructors for a default policy, a length, a copy of another policy and a native byte vector.
 * Disposal deletes the native object when owned, then defers to the base so both handles end up
 * zeroed.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TopicDataQosPolicy : GenericDataQosPolicy {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer upcast to its native type, while this class keeps the original
  /// for its own delete.
  /// </summary>
  internal TopicDataQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.TopicDataQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TopicDataQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TopicDataQosPolicy obj) {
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
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TopicDataQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public TopicDataQosPolicy() : this(fastddsPINVOKE.new_TopicDataQosPolicy__SWIG_0(), true) {
  }

  /// <summary>
  /// in_length goes to the native constructor unchanged; the new wrapper owns the result.
  /// </summary>
  public TopicDataQosPolicy(ushort in_length) : this(fastddsPINVOKE.new_TopicDataQosPolicy__SWIG_1(in_length), true) {
  }

  /// <summary>
  /// Copies from another policy; a null argument reaches native code as a zero handle, and any
  /// exception native code records is rethrown here.
  /// </summary>
  public TopicDataQosPolicy(TopicDataQosPolicy data) : this(fastddsPINVOKE.new_TopicDataQosPolicy__SWIG_2(TopicDataQosPolicy.getCPtr(data)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Builds the policy from a native byte vector passed by handle, rethrowing any recorded native
  /// exception.
  /// </summary>
  public TopicDataQosPolicy(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t data) : this(fastddsPINVOKE.new_TopicDataQosPolicy__SWIG_3(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t.getCPtr(data)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
