/*
 * Wraps a native topic entity beneath DomainEntity. The constructor hands an upcast pointer to the
 * base wrapper and keeps the original pointer for topic-specific calls. The accessors for
 * participant, QoS and listener return non-owning wrappers or integer status codes from native
 * code.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class Topic : DomainEntity {
  private HandleRef swigCPtr;

  /// <summary>
  /// Two handles exist: the base holds the upcast pointer and this class keeps the original;
  /// disposal zeroes this one, then the base zeroes its own.
  /// </summary>
  internal Topic(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.Topic_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Topic obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Topic obj) {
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
  /// When the wrapper owns its native object, the flag is cleared and MethodAccessException is
  /// thrown before either handle is zeroed. Non-owning wrappers drop their handle and then let the
  /// base do the same.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public DomainParticipant get_participant() {
    IntPtr cPtr = fastddsPINVOKE.Topic_get_participant(swigCPtr);
    // Non-owning: the participant remains owned by native code, and a null native pointer becomes
    // null.
    return (cPtr == IntPtr.Zero) ? null : new DomainParticipant(cPtr, false);
  }

  public TopicQos get_qos() {
    // Returns a non-owning view of the native QoS; the overload below fills a caller-provided
    // object and returns a native status code instead.
    return new TopicQos(fastddsPINVOKE.Topic_get_qos__SWIG_0(swigCPtr), false);
  }

  public int get_qos(TopicQos qos) {
    int ret = fastddsPINVOKE.Topic_get_qos__SWIG_1(swigCPtr, TopicQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int set_qos(TopicQos qos) {
    int ret = fastddsPINVOKE.Topic_set_qos(swigCPtr, TopicQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public TopicListener get_listener() {
    IntPtr cPtr = fastddsPINVOKE.Topic_get_listener(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new TopicListener(cPtr, false);
  }

  public int set_listener(TopicListener listener, StatusMask mask) {
    int ret = fastddsPINVOKE.Topic_set_listener__SWIG_0(swigCPtr, TopicListener.getCPtr(listener), StatusMask.getCPtr(mask));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the masked overload, this one does not check for a pending native exception.
  /// </summary>
  public int set_listener(TopicListener listener) {
    int ret = fastddsPINVOKE.Topic_set_listener__SWIG_1(swigCPtr, TopicListener.getCPtr(listener));
    return ret;
  }

  public SWIGTYPE_p_eprosima__fastdds__dds__TopicDescriptionImpl get_impl() {
    IntPtr cPtr = fastddsPINVOKE.Topic_get_impl(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__TopicDescriptionImpl(cPtr, false);
  }

}

}
