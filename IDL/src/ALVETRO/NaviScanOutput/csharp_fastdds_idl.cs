/*
 * Wraps three native Fast DDS types for the ScanLaserPolar_t sample: the sample itself, its topic
 * type that serializes and keys samples, and a sequence of samples. Each wrapper holds a HandleRef
 * to a native object and sends its work through csharp_fastdds_idlPINVOKE. An ownership flag
 * decides whether disposing a wrapper deletes the native object. Public constructors create owning
 * wrappers, while the wrappers returned by the getters and by At do not own their objects. After
 * native calls that can fail, a pending exception is checked and rethrown on the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.NaviScanOutput {

  /// <summary>
  /// Managed handle to one native sample holding common instrument data and a vector of polar
  /// points. Each getter and setter pair shares a name and differs only by its argument.
  /// </summary>
  public class ScanLaserPolar_t : IDisposable, FastDDS.IRTPSData {
    /// <summary>
    /// HandleRef keeps this wrapper reachable while a native call that uses the pointer runs, so
    /// the finalizer cannot free the object mid-call. It is set to a zero handle once the wrapper
    /// is disposed.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// True only when this wrapper must delete the native object. It is cleared before deletion and
    /// on release, so the object is never deleted twice.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// Pass cMemoryOwn as true only when this wrapper alone is to delete the pointer. The getters
    /// below and the sequence's At pass false.
    /// </summary>
    internal ScanLaserPolar_t(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// Null maps to a zero handle, so a null argument reaches native code as a null pointer instead
    /// of throwing here.
    /// </summary>
    internal static HandleRef getCPtr(ScanLaserPolar_t obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Hands ownership to the caller. The flag is cleared first, so the following Dispose only
    /// zeroes this wrapper's handle and the returned pointer stays live. A non-owning wrapper
    /// throws, and null gives a zero handle.
    /// </summary>
    internal static HandleRef swigRelease(ScanLaserPolar_t obj) {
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

    /// <summary>
    /// The finalizer covers owners that were never disposed. Dispose(false) runs the same native
    /// delete as an explicit dispose, because the body ignores the argument.
    /// </summary>
    ~ScanLaserPolar_t() {
      Dispose(false);
    }

    /// <summary>
    /// SuppressFinalize comes after the explicit dispose, so the finalizer does not repeat the
    /// work.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The lock stops a finalizer and an explicit Dispose from racing. Once the handle is zero,
    /// later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanLaserPolar_t(swigCPtr);
          }
          // Zeroing applies to owning and non-owning wrappers alike, so GetHandle returns
          // IntPtr.Zero after disposal.
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    public IntPtr GetHandle() {
      return swigCPtr.Handle;
    }

    /// <summary>
    /// Allocates a fresh native sample that this wrapper owns.
    /// </summary>
    public ScanLaserPolar_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_0(), true) {
    }

    /// <summary>
    /// Copies x natively into a new owned object. A null x becomes a null pointer through getCPtr,
    /// and any exception the native side recorded is thrown after construction.
    /// </summary>
    public ScanLaserPolar_t(ScanLaserPolar_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_1(ScanLaserPolar_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Setter overload: hands the argument's pointer to the native side and leaves the argument
    /// wrapper's own ownership flag unchanged.
    /// </summary>
    public void CommonInstrumentData(CommonInstrumentData_t _CommonInstrumentData) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_0(swigCPtr, CommonInstrumentData_t.getCPtr(_CommonInstrumentData));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Getter overload: the result does not own its pointer, so disposing it never frees native
    /// memory.
    /// </summary>
    public CommonInstrumentData_t CommonInstrumentData() {
      return new CommonInstrumentData_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_2(swigCPtr), false);
    }

    public void Data(ScanLaserPolarPoint_t_vector _Data) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_0(swigCPtr, ScanLaserPolarPoint_t_vector.getCPtr(_Data));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Returns a non-owning vector wrapper, in the same way as CommonInstrumentData().
    /// </summary>
    public ScanLaserPolarPoint_t_vector Data() {
      return new ScanLaserPolarPoint_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_2(swigCPtr), false);
    }
  }

  /// <summary>
  /// Topic type for ScanLaserPolar_t. Each override forwards to the native type object, which works
  /// on samples passed as raw IntPtr data.
  /// </summary>
  public class ScanLaserPolar_tPubSubType : FastDDS.TopicDataType {
    /// <summary>
    /// Pointer typed as this class. The base gets the upcast pointer to its own native type
    /// instead.
    /// </summary>
    private HandleRef swigCPtr;

    /// <summary>
    /// The ownership flag goes to the base constructor, and Dispose below reads that inherited
    /// swigCMemOwn.
    /// </summary>
    internal ScanLaserPolar_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(ScanLaserPolar_tPubSubType obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(ScanLaserPolar_tPubSubType obj) {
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

    /// <summary>
    /// Deletes through this class's pointer and then runs the base cleanup. The shared flag is
    /// already cleared by then, so the base sees the object as no longer owned.
    /// </summary>
    protected override void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public ScanLaserPolar_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType(), true) {
    }

    /// <summary>
    /// Writes the sample at data into payload in the chosen representation, passing the enum as its
    /// int value. A false result means failure, and native exceptions are rethrown after the call.
    /// </summary>
    public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Gives the number of bytes the sample at data needs in that representation, so a payload can
    /// be sized before serialize is called.
    /// </summary>
    public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    }

    /// <summary>
    /// The four compute_key overloads take either a serialized payload or a sample pointer, each
    /// with or without force_md5. The key goes into ihandle, and the bool reports success.
    /// </summary>
    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Returns an unwrapped native sample. Release it through delete_data on this type, because no
    /// managed wrapper owns it.
    /// </summary>
    public override IntPtr create_data() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_create_data(swigCPtr);
    }

    public override void delete_data(IntPtr data) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_delete_data(swigCPtr, data);
    }

    public override void register_type_object_representation() {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_register_type_object_representation(swigCPtr);
    }

    public override bool is_bounded() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_bounded(swigCPtr);
    }

    /// <summary>
    /// The representation is passed as its int value, the same way as in serialize.
    /// </summary>
    public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    }

    /// <summary>
    /// Builds a sample in caller-supplied memory, and the bool reports whether it did.
    /// </summary>
    public override bool construct_sample(IntPtr memory) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_construct_sample(swigCPtr, memory);
    }
  }

  /// <summary>
  /// Sequence of ScanLaserPolar_t samples layered on _ScanLaserPolar_tSeq, with the same
  /// two-pointer ownership handling as the topic type.
  /// </summary>
  public class ScanLaserPolar_tSeq : _ScanLaserPolar_tSeq {
    private HandleRef swigCPtr;

    internal ScanLaserPolar_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(ScanLaserPolar_tSeq obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(ScanLaserPolar_tSeq obj) {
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
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public ScanLaserPolar_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_0(), true) {
    }

    /// <summary>
    /// max is passed unchanged to the native constructor.
    /// </summary>
    public ScanLaserPolar_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_1(max), true) {
    }

    /// <summary>
    /// Copies other into a new owned sequence and rethrows any native error.
    /// </summary>
    public ScanLaserPolar_tSeq(ScanLaserPolar_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_2(ScanLaserPolar_tSeq.getCPtr(other)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The count is returned as uint, the same type as the index that At takes.
    /// </summary>
    public uint Count() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_Count(swigCPtr);
    }

    /// <summary>
    /// Returns a non-owning view of element i, so disposing it leaves the sequence untouched.
    /// Managed code does no bounds check on i.
    /// </summary>
    public ScanLaserPolar_t At(uint i) {
      return new ScanLaserPolar_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_At(swigCPtr, i), false);
    }
  }

}
