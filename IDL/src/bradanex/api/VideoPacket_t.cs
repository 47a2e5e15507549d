/*
 * Gives managed code a handle-backed video packet record whose fields are read and written through
 * csharp_fastdds_idlPINVOKE accessors. Unlike the other wrappers, this class owns its whole
 * disposal path: the finalizer and the public Dispose both route into Dispose(bool), which frees
 * the native object only when swigCMemOwn is set. GetHandle exposes the raw pointer for
 * FastDDS.IRTPSData. Object-typed getters return wrappers that do not own their memory.
 */
namespace IDL.bradanex.api {
using System;
using System.Runtime.InteropServices;

public class VideoPacket_t : IDisposable, FastDDS.IRTPSData {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. Dispose and swigRelease clear it.
  /// </summary>
  protected bool swigCMemOwn;

  internal VideoPacket_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VideoPacket_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(VideoPacket_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// The finalizer passes false, but the native delete still runs when ownership is held, because
  /// Dispose(bool) does not branch on disposing.
  /// </summary>
  ~VideoPacket_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After an explicit Dispose the finalizer is suppressed; it would only find a zero handle
    // anyway.
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_VideoPacket_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Returns IntPtr.Zero once the object has been disposed or released.
  /// </summary>
  public IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public VideoPacket_t() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_VideoPacket_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The native side builds a new packet from x, and this wrapper owns it. A null x reaches native
  /// code as a zero handle, and any raised error is rethrown.
  /// </summary>
  public VideoPacket_t(VideoPacket_t x) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_VideoPacket_t__SWIG_1(VideoPacket_t.getCPtr(x)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public void serial_id(fixed_string_100 _serial_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_serial_id__SWIG_0(swigCPtr, fixed_string_100.getCPtr(_serial_id));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned fixed_string_100 is created with ownership false, so disposing it does not free
  /// anything inside this packet.
  /// </summary>
  public fixed_string_100 serial_id() {
    fixed_string_100 ret = new fixed_string_100(csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_serial_id__SWIG_2(swigCPtr), false);
    return ret;
  }

  public void timestamp(TimeStamp_t _timestamp) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_timestamp__SWIG_0(swigCPtr, TimeStamp_t.getCPtr(_timestamp));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public TimeStamp_t timestamp() {
    TimeStamp_t ret = new TimeStamp_t(csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_timestamp__SWIG_2(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// Scalar fields pass by value in both directions, and their accessors have no pending-exception
  /// check.
  /// </summary>
  public void frame_id(long _frame_id) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_frame_id__SWIG_0(swigCPtr, _frame_id);
  }

  public long frame_id() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_frame_id__SWIG_1(swigCPtr);
    return ret;
  }

  public void pts_ns(long _pts_ns) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_pts_ns__SWIG_0(swigCPtr, _pts_ns);
  }

  public long pts_ns() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_pts_ns__SWIG_1(swigCPtr);
    return ret;
  }

  public void dts_ns(long _dts_ns) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_dts_ns__SWIG_0(swigCPtr, _dts_ns);
  }

  public long dts_ns() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_dts_ns__SWIG_1(swigCPtr);
    return ret;
  }

  public void duration_ns(long _duration_ns) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_duration_ns__SWIG_0(swigCPtr, _duration_ns);
  }

  public long duration_ns() {
    long ret = csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_duration_ns__SWIG_1(swigCPtr);
    return ret;
  }

  public void data(uint8_t_vector _data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_data__SWIG_0(swigCPtr, uint8_t_vector.getCPtr(_data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same non-owning pattern as the serial_id and timestamp getters, so disposing the vector
  /// wrapper leaves the packet's data alone.
  /// </summary>
  public uint8_t_vector data() {
    uint8_t_vector ret = new uint8_t_vector(csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_data__SWIG_2(swigCPtr), false);
    return ret;
  }

  /// <summary>
  /// String overload of the serial_id setter. The text goes to native code, and any error raised
  /// there is rethrown through the pending-exception check.
  /// </summary>
  public void serial_id(string value) {
    csharp_fastdds_idlPINVOKE.bradanex_api_VideoPacket_t_serial_id__SWIG_3(swigCPtr, value);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
