/*
 * Wraps a native topic description, exposing its participant, name, type name and implementation
 * pointer, with non-owning wrappers for the object results. Instances are created only by internal
 * code.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TopicDescription : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TopicDescription(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TopicDescription obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TopicDescription obj) {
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

  ~TopicDescription() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// When owned, the flag is cleared and MethodAccessException is thrown before the handle is
  /// zeroed; non-owning wrappers simply drop their handle. Both Dispose and the finalizer route
  /// here.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public virtual DomainParticipant get_participant() {
    IntPtr cPtr = fastddsPINVOKE.TopicDescription_get_participant(swigCPtr);
    // The participant wrapper does not own the native participant; a null pointer maps to null.
    return (cPtr == IntPtr.Zero) ? null : new DomainParticipant(cPtr, false);
  }

  public string get_name() {
    string ret = fastddsPINVOKE.TopicDescription_get_name(swigCPtr);
    return ret;
  }

  public string get_type_name() {
    string ret = fastddsPINVOKE.TopicDescription_get_type_name(swigCPtr);
    return ret;
  }

  public virtual SWIGTYPE_p_eprosima__fastdds__dds__TopicDescriptionImpl get_impl() {
    IntPtr cPtr = fastddsPINVOKE.TopicDescription_get_impl(swigCPtr);
    // Non-owning wrapper over the native implementation pointer, or null when native code returns
    // none.
    return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__TopicDescriptionImpl(cPtr, false);
  }

}

}
