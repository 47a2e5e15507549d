/*
 * Wraps a native reliable-writer QoS object with the same ownership rules as the other wrappers:
 * Dispose deletes the native object only while swigCMemOwn is true. The public constructor creates
 * and owns one. The properties forward to fastddsPINVOKE, with the two object-valued getters
 * returning non-owning wrappers and the boolean passed by value.
 */
namespace FastDDS
{
    using System;
    using System.Runtime.InteropServices;
    
    public class RTPSReliableWriterQos : IDisposable {
    private HandleRef swigCPtr;
    protected bool swigCMemOwn;

    internal RTPSReliableWriterQos(nint cPtr, bool cMemoryOwn)
    {
        swigCMemOwn = cMemoryOwn;
        swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(RTPSReliableWriterQos obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

    /// <summary>
    /// Passes ownership out: the returned handle stays valid, while this wrapper is disposed
    /// without deleting. It throws if the wrapper did not own its memory.
    /// </summary>
    internal static HandleRef swigRelease(RTPSReliableWriterQos obj)
    {
        if (obj != null)
        {
            if (!obj.swigCMemOwn)
            {
                throw new ApplicationException("Cannot release ownership as memory is not owned");
            }
            var result = obj.swigCPtr;
            obj.swigCMemOwn = false;
            obj.Dispose();
            return result;
        }
        else
        {
            return new HandleRef(null, IntPtr.Zero);
        }
    }

    ~RTPSReliableWriterQos() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      global::System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls are no-ops once the handle is zero, and only an owning wrapper triggers the
    /// native delete.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if(swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            fastddsPINVOKE.delete_RTPSReliableWriterQos(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    public RTPSReliableWriterQos() : this(fastddsPINVOKE.new_RTPSReliableWriterQos(), true)
    {
    }
        /// <summary>
        /// Forwards to the native clear on the wrapped object; ownership is not affected.
        /// </summary>
        public void clear() => fastddsPINVOKE.RTPSReliableWriterQos_clear(swigCPtr);

        public WriterTimes times {
    set {
      fastddsPINVOKE.RTPSReliableWriterQos_times_set(swigCPtr, WriterTimes.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.RTPSReliableWriterQos_times_get(swigCPtr);
      // Wrapped without ownership, so the returned object must not be relied on to free anything;
      // a zero pointer yields null.
      return (cPtr == IntPtr.Zero) ? null : new WriterTimes(cPtr, false);
    }
  }

  public DisablePositiveACKsQosPolicy disable_positive_acks {
    set {
      fastddsPINVOKE.RTPSReliableWriterQos_disable_positive_acks_set(swigCPtr, DisablePositiveACKsQosPolicy.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.RTPSReliableWriterQos_disable_positive_acks_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new DisablePositiveACKsQosPolicy(cPtr, false);
    }
  }

  /// <summary>
  /// Read and written directly as a bool through the native accessors, with no wrapper object
  /// involved.
  /// </summary>
  public bool disable_heartbeat_piggyback {
    set {
      fastddsPINVOKE.RTPSReliableWriterQos_disable_heartbeat_piggyback_set(swigCPtr, value);
    } 
    get {
      bool ret = fastddsPINVOKE.RTPSReliableWriterQos_disable_heartbeat_piggyback_get(swigCPtr);
      return ret;
    } 
  }
        }
}
