/*
 * Wraps a native partition entry that reports its name and size. Instances come either from the
 * policy iterator's __ref__ or from the public constructor, which builds a native object from a
 * raw pointer and takes ownership of the result.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class Partition_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal Partition_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Partition_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(Partition_t obj) {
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

  ~Partition_t() {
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
          fastddsPINVOKE.delete_Partition_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// ptr is passed to native code as is; nothing here checks it for zero.
  /// </summary>
  public Partition_t(IntPtr ptr) : this(fastddsPINVOKE.new_Partition_t(ptr), true) {
  }

  /// <summary>
  /// Both queries read the native object on each call; nothing is cached in managed fields.
  /// </summary>
  public uint size() {
    uint ret = fastddsPINVOKE.Partition_t_size(swigCPtr);
    return ret;
  }

  public string name() {
    string ret = fastddsPINVOKE.Partition_t_name(swigCPtr);
    return ret;
  }

}

}
