/*
 * Wraps a native content filter whose evaluate call decides, on the native side, whether a
 * serialized sample passes for a given reader GUID. Disposal deletes the native filter only when
 * this wrapper owns it. It then zeroes the handle, so later Dispose calls do nothing.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class IContentFilter : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposing this wrapper deletes the native filter.
  /// </summary>
  protected bool swigCMemOwn;

  internal IContentFilter(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IContentFilter obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the handle and gives up ownership, so the following Dispose only zeroes the handle. A
  /// non-owning wrapper throws.
  /// </summary>
  internal static HandleRef swigRelease(IContentFilter obj) {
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

  ~IContentFilter() {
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
          fastddsPINVOKE.delete_IContentFilter(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each argument is passed as its handle, with a null argument becoming a zero handle. A pending
  /// native exception is thrown instead of returning the result.
  /// </summary>
  public virtual bool evaluate(SerializedPayload_t payload, FilterSampleInfo sample_info, GUID_t reader_guid) {
    bool ret = fastddsPINVOKE.IContentFilter_evaluate(swigCPtr, SerializedPayload_t.getCPtr(payload), FilterSampleInfo.getCPtr(sample_info), GUID_t.getCPtr(reader_guid));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
