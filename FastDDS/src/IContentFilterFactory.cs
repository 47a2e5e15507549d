/*
 * Wraps a native factory that creates and deletes content filters, with both operations forwarded
 * to native calls that return an int. An ownership flag decides whether disposal deletes the
 * native factory. The handle is zeroed afterwards, so repeated disposal is a no-op.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class IContentFilterFactory : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, disposal deletes the native factory.
  /// </summary>
  protected bool swigCMemOwn;

  internal IContentFilterFactory(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IContentFilterFactory obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the handle and gives up ownership; the following Dispose then only zeroes the handle.
  /// A non-owning wrapper throws.
  /// </summary>
  internal static HandleRef swigRelease(IContentFilterFactory obj) {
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

  ~IContentFilterFactory() {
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
          fastddsPINVOKE.delete_IContentFilterFactory(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// filter_instance is passed as a handle to a pointer to an IContentFilter pointer. The int is
  /// the native return value, passed through unchanged once any pending native exception has been
  /// thrown.
  /// </summary>
  public virtual int create_content_filter(string filter_class_name, string type_name, TopicDataType data_type, string filter_expression, SWIGTYPE_p_LoanableTypedCollectionT_char_const_p_t filter_parameters, SWIGTYPE_p_p_eprosima__fastdds__dds__IContentFilter filter_instance) {
    int ret = fastddsPINVOKE.IContentFilterFactory_create_content_filter(swigCPtr, filter_class_name, type_name, TopicDataType.getCPtr(data_type), filter_expression, SWIGTYPE_p_LoanableTypedCollectionT_char_const_p_t.getCPtr(filter_parameters), SWIGTYPE_p_p_eprosima__fastdds__dds__IContentFilter.getCPtr(filter_instance));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual int delete_content_filter(string filter_class_name, IContentFilter filter_instance) {
    // Unlike create_content_filter, this call does not check for a pending native exception.
    return fastddsPINVOKE.IContentFilterFactory_delete_content_filter(swigCPtr, filter_class_name, IContentFilter.getCPtr(filter_instance));
  }

}

}
