/*
 * Wraps a native list of partition names that also acts as a Parameter_t. Names go in through
 * push_back, setNames or names(StringVector). They come out as a whole through getNames or
 * names(), one at a time through __getitem__, or by walking the nested const iterator from begin()
 * to end(), whose __ref__ yields a Partition_t. Calls that can fail are followed by a
 * pending-exception check, which rethrows the recorded native error here.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class PartitionQosPolicy : Parameter_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base class gets an upcast pointer; swigCPtr keeps the original pointer for this class's
  /// own calls.
  /// </summary>
  internal PartitionQosPolicy(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.PartitionQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PartitionQosPolicy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(PartitionQosPolicy obj) {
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
          // The flag is cleared first, so base.Dispose does not see owned memory.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PartitionQosPolicy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public PartitionQosPolicy() : this(fastddsPINVOKE.new_PartitionQosPolicy__SWIG_0(), true) {
  }

  /// <summary>
  /// in_length is a ushort, so values above 65535 cannot be passed.
  /// </summary>
  public PartitionQosPolicy(ushort in_length) : this(fastddsPINVOKE.new_PartitionQosPolicy__SWIG_1(in_length), true) {
  }

  public PartitionQosPolicy(PartitionQosPolicy b) : this(fastddsPINVOKE.new_PartitionQosPolicy__SWIG_2(PartitionQosPolicy.getCPtr(b)), true) {
    // Checked right after the native copy runs, so a failure surfaces in this constructor rather
    // than on a later call.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PartitionQosPolicy_const_iterator begin() {
    // Each call yields a new iterator that owns its native object and frees it on Dispose or
    // finalization.
    return new PartitionQosPolicy_const_iterator(fastddsPINVOKE.PartitionQosPolicy_begin(swigCPtr), true);
  }

  public PartitionQosPolicy_const_iterator end() {
    return new PartitionQosPolicy_const_iterator(fastddsPINVOKE.PartitionQosPolicy_end(swigCPtr), true);
  }

  public uint size() {
    uint ret = fastddsPINVOKE.PartitionQosPolicy_size(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returned as a uint, not a bool, so it cannot be used directly in a C# condition.
  /// </summary>
  public uint empty() {
    uint ret = fastddsPINVOKE.PartitionQosPolicy_empty(swigCPtr);
    return ret;
  }

  public void set_max_size(uint size) {
    fastddsPINVOKE.PartitionQosPolicy_set_max_size(swigCPtr, size);
  }

  public uint max_size() {
    uint ret = fastddsPINVOKE.PartitionQosPolicy_max_size(swigCPtr);
    return ret;
  }

  public void push_back(string name) {
    fastddsPINVOKE.PartitionQosPolicy_push_back(swigCPtr, name);
  }

  public virtual void clear() {
    fastddsPINVOKE.PartitionQosPolicy_clear(swigCPtr);
  }

  public StringVector getNames() {
    // The returned StringVector is marked as owning its pointer and frees it when disposed.
    StringVector ret = new StringVector(fastddsPINVOKE.PartitionQosPolicy_getNames(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// A null nam becomes a zero handle through getCPtr; any native error is thrown here.
  /// </summary>
  public void setNames(StringVector nam) {
    fastddsPINVOKE.PartitionQosPolicy_setNames(swigCPtr, StringVector.getCPtr(nam));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This getter and the names(StringVector) setter work the same way as getNames and setNames.
  /// </summary>
  public StringVector names() {
    StringVector ret = new StringVector(fastddsPINVOKE.PartitionQosPolicy_names__SWIG_0(swigCPtr), true);
    return ret;
  }

  public void names(StringVector nam) {
    fastddsPINVOKE.PartitionQosPolicy_names__SWIG_1(swigCPtr, StringVector.getCPtr(nam));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint __len__() {
    uint ret = fastddsPINVOKE.PartitionQosPolicy___len__(swigCPtr);
    return ret;
  }

  /// <summary>
  /// i is passed on unchecked; any out-of-range handling happens natively and reaches the caller
  /// through the pending-exception check.
  /// </summary>
  public string __getitem__(int i) {
    string ret = fastddsPINVOKE.PartitionQosPolicy___getitem__(swigCPtr, i);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Nested wrapper for the policy's const iterator. It follows the same ownership rules as the
  /// outer class but has its own delete entry point.
  /// </summary>
  public class PartitionQosPolicy_const_iterator : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal PartitionQosPolicy_const_iterator(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(PartitionQosPolicy_const_iterator obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(PartitionQosPolicy_const_iterator obj) {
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

    ~PartitionQosPolicy_const_iterator() {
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
            fastddsPINVOKE.delete_PartitionQosPolicy_PartitionQosPolicy_const_iterator(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    /// <summary>
    /// Builds an iterator from a raw unsigned char pointer wrapper; the new native iterator is
    /// owned by this wrapper.
    /// </summary>
    public PartitionQosPolicy_const_iterator(SWIGTYPE_p_unsigned_char ptr) : this(fastddsPINVOKE.new_PartitionQosPolicy_PartitionQosPolicy_const_iterator(SWIGTYPE_p_unsigned_char.getCPtr(ptr)), true) {
    }

    /// <summary>
    /// Each call wraps the returned pointer as an owning Partition_t, which frees it on Dispose.
    /// </summary>
    public Partition_t __ref__() {
      Partition_t ret = new Partition_t(fastddsPINVOKE.PartitionQosPolicy_PartitionQosPolicy_const_iterator___ref__(swigCPtr), true);
      return ret;
    }

  }

}

}
