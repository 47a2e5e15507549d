/*
 * Wraps a native four-part version number made of major, minor, patch and tweak. Each part is a
 * byte held in native memory and read or written through its own property. The public constructor
 * allocates the native object and owns it; wrappers built through the internal constructor may
 * only borrow the pointer.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ProductVersion_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ProductVersion_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ProductVersion_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ProductVersion_t obj) {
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

  ~ProductVersion_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Only the explicit Dispose path suppresses finalization; the finalizer reaches the same code
  /// with disposing false, which this method ignores.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ProductVersion_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Each part ranges from 0 to 255. Every access is a separate native call, so reading all four
  /// parts is not atomic against a concurrent writer.
  /// </summary>
  public byte major {
    set {
      fastddsPINVOKE.ProductVersion_t_major_set(swigCPtr, value);
    } 
    get {
      byte ret = fastddsPINVOKE.ProductVersion_t_major_get(swigCPtr);
      return ret;
    } 
  }

  public byte minor {
    set {
      fastddsPINVOKE.ProductVersion_t_minor_set(swigCPtr, value);
    } 
    get {
      byte ret = fastddsPINVOKE.ProductVersion_t_minor_get(swigCPtr);
      return ret;
    } 
  }

  public byte patch {
    set {
      fastddsPINVOKE.ProductVersion_t_patch_set(swigCPtr, value);
    } 
    get {
      byte ret = fastddsPINVOKE.ProductVersion_t_patch_get(swigCPtr);
      return ret;
    } 
  }

  public byte tweak {
    set {
      fastddsPINVOKE.ProductVersion_t_tweak_set(swigCPtr, value);
    } 
    get {
      byte ret = fastddsPINVOKE.ProductVersion_t_tweak_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Marks the new native object as owned, so Dispose or the finalizer frees it.
  /// </summary>
  public ProductVersion_t() : this(fastddsPINVOKE.new_ProductVersion_t(), true) {
  }

}

}
