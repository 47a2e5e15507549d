/*
 * Mirrors a native incompatible-QoS status record: two counters, the last policy id and a sequence
 * of per-policy counts. Each field is read and written through its own native call. Nothing is
 * cached, so every get reflects the native record's current value. Disposal deletes the native
 * record only when this wrapper owns it, then zeroes the handle.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class IncompatibleQosStatus : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True for records made by the public constructor, which passes true; disposal then deletes the
  /// native record.
  /// </summary>
  protected bool swigCMemOwn;

  internal IncompatibleQosStatus(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IncompatibleQosStatus obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(IncompatibleQosStatus obj) {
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

  ~IncompatibleQosStatus() {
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
          fastddsPINVOKE.delete_IncompatibleQosStatus(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public uint total_count {
    set {
      fastddsPINVOKE.IncompatibleQosStatus_total_count_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.IncompatibleQosStatus_total_count_get(swigCPtr);
    } 
  }

  public uint total_count_change {
    set {
      fastddsPINVOKE.IncompatibleQosStatus_total_count_change_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.IncompatibleQosStatus_total_count_change_get(swigCPtr);
    } 
  }

  public QosPolicyId_t last_policy_id {
    set {
      // The enum crosses as an int and is cast back to QosPolicyId_t on read. No range check is
      // applied, so any native int becomes an enum value.
      fastddsPINVOKE.IncompatibleQosStatus_last_policy_id_set(swigCPtr, (int)value);
    } 
    get {
      QosPolicyId_t ret = (QosPolicyId_t)fastddsPINVOKE.IncompatibleQosStatus_last_policy_id_get(swigCPtr);
      return ret;
    } 
  }

  public QosPolicyCountSeq policies {
    set {
      // A null value is sent as a zero handle through getCPtr.
      fastddsPINVOKE.IncompatibleQosStatus_policies_set(swigCPtr, QosPolicyCountSeq.getCPtr(value));
    } 
    get {
      // Returns null when native gives zero; otherwise the sequence is wrapped with ownership
      // false.
      IntPtr cPtr = fastddsPINVOKE.IncompatibleQosStatus_policies_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new QosPolicyCountSeq(cPtr, false);
    } 
  }

  public IncompatibleQosStatus() : this(fastddsPINVOKE.new_IncompatibleQosStatus(), true) {
  }

}

}
