/*
 * Owning wrapper around a native shared pointer to a topic data type. The public constructor
 * creates a new native instance and marks it owned, so disposal or finalization deletes it.
 * Nothing else is exposed.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TopicDataTypeShrPtr : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TopicDataTypeShrPtr(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TopicDataTypeShrPtr obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TopicDataTypeShrPtr obj) {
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

  ~TopicDataTypeShrPtr() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The lock and the zero-handle check mean that repeated or concurrent disposal deletes the
  /// native object at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TopicDataTypeShrPtr(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public TopicDataTypeShrPtr() : this(fastddsPINVOKE.new_TopicDataTypeShrPtr(), true) {
  }

}

}
