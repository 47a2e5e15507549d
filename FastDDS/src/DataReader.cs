/*
 * Wraps a native data reader in a managed class whose public methods each forward to a matching
 * entry point in fastddsPINVOKE. Each call passes this object's stored native handle, plus the
 * native handles of wrapper arguments obtained through their getCPtr helpers. Results come back as
 * integer codes, booleans, counts, or new wrapper objects built around returned pointers, where a
 * zero pointer becomes null. Most methods check SWIGPendingException right after the native call
 * and rethrow what the native side recorded; some return the native result without that check.
 * Dispose and swigRelease share the base class's ownership flag, which decides whether the native
 * reader is deleted from here.
 */
namespace FastDDS {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Keeps its own handle to the native reader alongside the one held by the DomainEntity base.
	/// Reader-specific calls use this pointer, while base members use the upcast pointer the base
	/// was given.
	/// </summary>
	public class DataReader : DomainEntity {
  /// <summary>
  /// Native reader pointer paired with this wrapper. Dispose zeroes it, and after that every
  /// forwarding call passes a zero handle.
  /// </summary>
  private HandleRef swigCPtr;

		/// <summary>
		/// The base receives the pointer converted by DataReader_SWIGUpcast, while this field keeps
		/// the unconverted cPtr. cMemoryOwn decides whether Dispose deletes the native reader.
		/// </summary>
		internal DataReader(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DataReader_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Lets other wrappers pass a reader into native calls; a null reader maps to a zero handle
  /// instead of throwing.
  /// </summary>
  internal static HandleRef getCPtr(DataReader obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Moves ownership of the native reader out of this wrapper and returns its handle. The managed
  /// wrapper is disposed, but the native reader is not deleted.
  /// </summary>
  internal static HandleRef swigRelease(DataReader obj) {
    if (obj != null) {
      // A wrapper that does not own its memory has no ownership to hand over, so the release is
      // refused with an exception.
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      // The handle is captured before Dispose, because Dispose zeroes the field.
      HandleRef ptr = obj.swigCPtr;
      // Clearing the flag first makes the following Dispose skip delete_DataReader, so only the
      // managed side is torn down.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      // Null input yields a zero handle, matching getCPtr.
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Runs under a lock on the wrapper itself. After the first run the handle is zero, so later
  /// calls skip the native delete and only reach base.Dispose again.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the delete, so this wrapper never issues a second delete
          // for the same pointer.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataReader(swigCPtr);
        }
        // The handle is zeroed whether or not this wrapper owned the memory, so a non-owning
        // wrapper also stops referring to the native reader.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Base cleanup runs inside the same lock, after this class has dropped its own pointer.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The sample goes into the native buffer that data exposes through GetHandle, and info receives
  /// its metadata. A null data throws NullReferenceException before any native call. No pending
  /// native exception is checked, so only the returned code reports failure.
  /// </summary>
  public int take_next_sample(IRTPSData data, SampleInfo info) {
    return fastddsPINVOKE.DataReader_take_next_sample(swigCPtr, data.GetHandle(), SampleInfo.getCPtr(info));
  }

  /// <summary>
  /// Overrides the base enable so the reader-specific native entry point is called with the reader
  /// pointer rather than the upcast one.
  /// </summary>
  public override int enable() {
    return fastddsPINVOKE.DataReader_enable(swigCPtr);
  }

  /// <summary>
  /// timeout crosses the boundary as its native handle. If the native side recorded an exception
  /// during the wait, it is thrown here and ret is discarded.
  /// </summary>
  public bool wait_for_unread_message(Time_t timeout) {
    bool ret = fastddsPINVOKE.DataReader_wait_for_unread_message(swigCPtr, Time_t.getCPtr(timeout));
    // Retrieve returns the exception recorded by the native call, which is thrown here so the
    // caller sees the failure rather than ret. Most methods below repeat this check immediately
    // after their native call.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native integer code. max_wait is passed by handle, and the same pending-exception
  /// rule applies.
  /// </summary>
  public int wait_for_historical_data(Time_t max_wait) {
    int ret = fastddsPINVOKE.DataReader_wait_for_historical_data(swigCPtr, Time_t.getCPtr(max_wait));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fullest read overload, with every filter passed as a ushort mask. The shorter overloads below
  /// drop trailing masks and call separate native entry points, __SWIG_1 to __SWIG_4. Whatever the
  /// omitted masks become is settled on the native side.
  /// </summary>
  public int read(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_read__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Omits instance_states; only the sample and view masks cross the boundary.
  /// </summary>
  public int read(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_read__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Only the sample mask is passed.
  /// </summary>
  public int read(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_read__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Only max_samples is passed; no state mask crosses the boundary.
  /// </summary>
  public int read(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_read__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes neither a sample limit nor any mask, only the two collections.
  /// </summary>
  public int read(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_read__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Filtering comes from a_condition's native handle instead of state masks; the pending-exception
  /// check still follows.
  /// </summary>
  public int read_w_condition(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ReadCondition a_condition) {
    int ret = fastddsPINVOKE.DataReader_read_w_condition(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, ReadCondition.getCPtr(a_condition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same mask pattern as read, with a_handle added after max_samples. Overloads __SWIG_1 to
  /// __SWIG_5 drop trailing arguments one at a time.
  /// </summary>
  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// No masks at all; only the limit and a_handle are passed.
  /// </summary>
  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload and the next pass no instance handle. The native entry point decides which
  /// instance, if any, is used.
  /// </summary>
  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_instance(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_read_instance__SWIG_5(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same argument layout as read_instance, but keyed by previous_handle. Overloads __SWIG_0 to
  /// __SWIG_5 shorten the argument list the same way.
  /// </summary>
  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload and the next pass no previous_handle across the boundary.
  /// </summary>
  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int read_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance__SWIG_5(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Combines previous_handle with a condition handle in place of masks.
  /// </summary>
  public int read_next_instance_w_condition(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ReadCondition a_condition) {
    int ret = fastddsPINVOKE.DataReader_read_next_instance_w_condition(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), ReadCondition.getCPtr(a_condition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike the IRTPSData form of take_next_sample, data is a raw address passed unchanged, so the
  /// caller supplies the native buffer directly. No pending exception is checked.
  /// </summary>
  public int read_next_sample(IntPtr data, SampleInfo info) {
    return fastddsPINVOKE.DataReader_read_next_sample(swigCPtr, data, SampleInfo.getCPtr(info));
  }

  /// <summary>
  /// The take overloads mirror read in argument order and entry-point numbering, __SWIG_0 to
  /// __SWIG_4, each dropping one trailing mask.
  /// </summary>
  public int take(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_take__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_take__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_take__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_take__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes only the collections, with no limit or masks.
  /// </summary>
  public int take(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_take__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Condition-based counterpart of take, with the same argument layout as read_w_condition.
  /// </summary>
  public int take_w_condition(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, ReadCondition a_condition) {
    int ret = fastddsPINVOKE.DataReader_take_w_condition(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, ReadCondition.getCPtr(a_condition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Instance-keyed take, shortened across __SWIG_0 to __SWIG_5 the same way as read_instance.
  /// </summary>
  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle), sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t a_handle) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(a_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload and the next omit a_handle entirely.
  /// </summary>
  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_instance(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_take_instance__SWIG_5(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same layout as read_next_instance, keyed by previous_handle.
  /// </summary>
  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states, ushort view_states, ushort instance_states) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_0(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states, view_states, instance_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states, ushort view_states) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_1(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states, view_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ushort sample_states) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_2(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), sample_states);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_3(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload and the next omit previous_handle.
  /// </summary>
  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_4(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public int take_next_instance(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance__SWIG_5(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Pairs previous_handle with a condition handle, as in read_next_instance_w_condition.
  /// </summary>
  public int take_next_instance_w_condition(LoanableCollection data_values, SampleInfoSeq sample_infos, int max_samples, InstanceHandle_t previous_handle, ReadCondition a_condition) {
    int ret = fastddsPINVOKE.DataReader_take_next_instance_w_condition(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos), max_samples, InstanceHandle_t.getCPtr(previous_handle), ReadCondition.getCPtr(a_condition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Overload of take_next_sample that reaches the same native entry point as the IRTPSData form,
  /// but with a raw address. That means no GetHandle call, so no null dereference happens here, and
  /// there is no pending-exception check.
  /// </summary>
  public int take_next_sample(IntPtr data, SampleInfo info) {
    return fastddsPINVOKE.DataReader_take_next_sample(swigCPtr, data, SampleInfo.getCPtr(info));
  }

  /// <summary>
  /// Hands both collections back to the native reader by handle, followed by the usual
  /// pending-exception check.
  /// </summary>
  public int return_loan(LoanableCollection data_values, SampleInfoSeq sample_infos) {
    int ret = fastddsPINVOKE.DataReader_return_loan(swigCPtr, LoanableCollection.getCPtr(data_values), SampleInfoSeq.getCPtr(sample_infos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// key_holder is passed as a raw address and handle as its native handle; the result is the
  /// native code.
  /// </summary>
  public int get_key_value(IntPtr key_holder, InstanceHandle_t handle) {
    int ret = fastddsPINVOKE.DataReader_get_key_value(swigCPtr, key_holder, InstanceHandle_t.getCPtr(handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The returned InstanceHandle_t is constructed with the ownership flag set to true, the same
  /// flag this class's constructor receives as cMemoryOwn.
  /// </summary>
  public InstanceHandle_t lookup_instance(IntPtr instance) {
    return new InstanceHandle_t(fastddsPINVOKE.DataReader_lookup_instance(swigCPtr, instance), true);
  }

  /// <summary>
  /// Fills info and returns the native code without a pending-exception check.
  /// </summary>
  public int get_first_untaken_info(SampleInfo info) {
    return fastddsPINVOKE.DataReader_get_first_untaken_info(swigCPtr, SampleInfo.getCPtr(info));
  }

  /// <summary>
  /// Calls a separate native entry point from the overload below, which takes mark_as_read
  /// explicitly; the count comes back as ulong.
  /// </summary>
  public ulong get_unread_count() {
    return fastddsPINVOKE.DataReader_get_unread_count__SWIG_0(swigCPtr);
  }

  /// <summary>
  /// mark_as_read is forwarded as given to the native entry point.
  /// </summary>
  public ulong get_unread_count(bool mark_as_read) {
    return fastddsPINVOKE.DataReader_get_unread_count__SWIG_1(swigCPtr, mark_as_read);
  }

  /// <summary>
  /// GUID_t is constructed with ownership false, unlike the handle and type results, which pass
  /// true.
  /// </summary>
  public GUID_t guid() {
    return new GUID_t(fastddsPINVOKE.DataReader_guid(swigCPtr), false);
  }

  /// <summary>
  /// Built with ownership true, as in lookup_instance.
  /// </summary>
  public InstanceHandle_t get_instance_handle() {
    return new InstanceHandle_t(fastddsPINVOKE.DataReader_get_instance_handle(swigCPtr), true);
  }

  /// <summary>
  /// TypeSupport wrapper constructed with ownership true.
  /// </summary>
  public TypeSupport type() {
    return new TypeSupport(fastddsPINVOKE.DataReader_type(swigCPtr), true);
  }

  /// <summary>
  /// A zero pointer becomes null; otherwise a wrapper is returned with ownership false.
  /// </summary>
  public TopicDescription get_topicdescription() {
    IntPtr cPtr = fastddsPINVOKE.DataReader_get_topicdescription(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new TopicDescription(cPtr, false);
  }

  /// <summary>
  /// Fills the caller-supplied status wrapper through its handle and returns the native code.
  /// </summary>
  public int get_requested_deadline_missed_status(DeadlineMissedStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_requested_deadline_missed_status(swigCPtr, DeadlineMissedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same fill-and-return pattern for the incompatible QoS status.
  /// </summary>
  public int get_requested_incompatible_qos_status(IncompatibleQosStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_requested_incompatible_qos_status(swigCPtr, IncompatibleQosStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Passes the QoS by handle; any native exception is rethrown instead of returning ret.
  /// </summary>
  public int set_qos(DataReaderQos qos) {
    int ret = fastddsPINVOKE.DataReader_set_qos(swigCPtr, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a wrapper built with ownership false. The overload below instead fills a
  /// caller-supplied object and reports a code.
  /// </summary>
  public DataReaderQos get_qos() {
    return new DataReaderQos(fastddsPINVOKE.DataReader_get_qos__SWIG_0(swigCPtr), false);
  }

  /// <summary>
  /// Copies into the caller's qos through its handle, with the pending-exception check.
  /// </summary>
  public int get_qos(DataReaderQos qos) {
    int ret = fastddsPINVOKE.DataReader_get_qos__SWIG_1(swigCPtr, DataReaderQos.getCPtr(qos));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This single-argument form skips the pending-exception check; the form that also takes mask
  /// performs it.
  /// </summary>
  public int set_listener(DataReaderListener listener) {
    return fastddsPINVOKE.DataReader_set_listener__SWIG_0(swigCPtr, DataReaderListener.getCPtr(listener));
  }

  /// <summary>
  /// mask crosses the boundary as its native handle.
  /// </summary>
  public int set_listener(DataReaderListener listener, StatusMask mask) {
    int ret = fastddsPINVOKE.DataReader_set_listener__SWIG_1(swigCPtr, DataReaderListener.getCPtr(listener), StatusMask.getCPtr(mask));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero pointer becomes null; otherwise a wrapper with ownership false is created around the
  /// native listener pointer.
  /// </summary>
  public DataReaderListener get_listener() {
    IntPtr cPtr = fastddsPINVOKE.DataReader_get_listener(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new DataReaderListener(cPtr, false);
  }

  /// <summary>
  /// Fills the liveliness status wrapper and returns the native code.
  /// </summary>
  public int get_liveliness_changed_status(LivelinessChangedStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_liveliness_changed_status(swigCPtr, LivelinessChangedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills a BaseStatus wrapper through its handle.
  /// </summary>
  public int get_sample_lost_status(BaseStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_sample_lost_status(swigCPtr, BaseStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the sample-rejected status wrapper and returns the native code.
  /// </summary>
  public int get_sample_rejected_status(SampleRejectedStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_sample_rejected_status(swigCPtr, SampleRejectedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the subscription-matched status wrapper and returns the native code.
  /// </summary>
  public int get_subscription_matched_status(SubscriptionMatchedStatus status) {
    int ret = fastddsPINVOKE.DataReader_get_subscription_matched_status(swigCPtr, SubscriptionMatchedStatus.getCPtr(status));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// publication_handle selects the entry, and publication_data receives it through its handle.
  /// </summary>
  public int get_matched_publication_data(PublicationBuiltinTopicData publication_data, InstanceHandle_t publication_handle) {
    int ret = fastddsPINVOKE.DataReader_get_matched_publication_data(swigCPtr, PublicationBuiltinTopicData.getCPtr(publication_data), InstanceHandle_t.getCPtr(publication_handle));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the caller's handle vector and returns the native code.
  /// </summary>
  public int get_matched_publications(InstanceHandleVector publication_handles) {
    int ret = fastddsPINVOKE.DataReader_get_matched_publications(swigCPtr, InstanceHandleVector.getCPtr(publication_handles));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// A zero pointer becomes null. The condition is wrapped with ownership false, and
  /// delete_readcondition accepts the same wrapper type.
  /// </summary>
  public ReadCondition create_readcondition(ushort sample_states, ushort view_states, ushort instance_states) {
    IntPtr cPtr = fastddsPINVOKE.DataReader_create_readcondition(swigCPtr, sample_states, view_states, instance_states);
    return (cPtr == IntPtr.Zero) ? null : new ReadCondition(cPtr, false);
  }

  /// <summary>
  /// The query condition comes back as an opaque pointer type. The wrapper is built before the
  /// pending check, so on error it is dropped and the exception thrown.
  /// </summary>
  public SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition create_querycondition(ushort sample_states, ushort view_states, ushort instance_states, string query_expression, StringVector query_parameters) {
    IntPtr cPtr = fastddsPINVOKE.DataReader_create_querycondition(swigCPtr, sample_states, view_states, instance_states, query_expression, StringVector.getCPtr(query_parameters));
    SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns the native code directly, with no pending-exception check.
  /// </summary>
  public int delete_readcondition(ReadCondition a_condition) {
    return fastddsPINVOKE.DataReader_delete_readcondition(swigCPtr, ReadCondition.getCPtr(a_condition));
  }

  /// <summary>
  /// A zero pointer becomes null; otherwise a Subscriber wrapper is created with ownership false.
  /// </summary>
  public Subscriber get_subscriber() {
    IntPtr cPtr = fastddsPINVOKE.DataReader_get_subscriber(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new Subscriber(cPtr, false);
  }

  /// <summary>
  /// Returns the native code with no pending-exception check.
  /// </summary>
  public int delete_contained_entities() {
    return fastddsPINVOKE.DataReader_delete_contained_entities(swigCPtr);
  }

  /// <summary>
  /// Passes the raw data address and info's handle, and returns the native boolean directly.
  /// </summary>
  public bool is_sample_valid(IntPtr data, SampleInfo info) {
    return fastddsPINVOKE.DataReader_is_sample_valid(swigCPtr, data, SampleInfo.getCPtr(info));
  }

  /// <summary>
  /// Fills the caller's LocatorList through its handle, with the usual pending-exception check.
  /// </summary>
  public int get_listening_locators(LocatorList locators) {
    int ret = fastddsPINVOKE.DataReader_get_listening_locators(swigCPtr, LocatorList.getCPtr(locators));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Fills the caller's SubscriptionBuiltinTopicData and returns the native code after the
  /// pending-exception check.
  /// </summary>
  public int get_subscription_builtin_topic_data(SubscriptionBuiltinTopicData subscription_data) {
    int ret = fastddsPINVOKE.DataReader_get_subscription_builtin_topic_data(swigCPtr, SubscriptionBuiltinTopicData.getCPtr(subscription_data));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

	}
}
