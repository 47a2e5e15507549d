/*
 * Wraps three native Fast DDS types for ScanPoint_t: the point sample with a position, an
 * intensity and a quality value, the topic type that serializes and keys such samples, and a
 * sequence of them. Every wrapper keeps a HandleRef and an ownership flag, and it reaches native
 * code only through csharp_fastdds_idlPINVOKE. Only owning wrappers delete their native object
 * when disposed. Views returned by Position() and At leave memory alone. Calls that can raise a
 * native error check the pending exception and rethrow it afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.ALVETRO.NaviScanOutput {

  /// <summary>
  /// One native scan point. Position is an IDL.ALVETRO.Geometry.Position32i_t object, while
  /// Intensity and Quality are plain ushort values.
  /// </summary>
  public class ScanPoint_t : IDisposable, FastDDS.IRTPSData {
    /// <summary>
    /// The wrapper reference inside HandleRef stops collection during native calls. The pointer
    /// becomes zero after disposal.
    /// </summary>
    private HandleRef swigCPtr;
    /// <summary>
    /// Decides whether Dispose deletes the native point. It is cleared before the delete and on
    /// release, so the same object is never freed twice.
    /// </summary>
    protected bool swigCMemOwn;

    /// <summary>
    /// Owning wrappers come from the public constructors. Position() and the sequence's At pass
    /// false here.
    /// </summary>
    internal ScanPoint_t(IntPtr cPtr, bool cMemoryOwn) {
      swigCMemOwn = cMemoryOwn;
      swigCPtr = new HandleRef(this, cPtr);
    }

    /// <summary>
    /// A null wrapper turns into a zero handle, so native code receives a null pointer.
    /// </summary>
    internal static HandleRef getCPtr(ScanPoint_t obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    /// <summary>
    /// Moves ownership out of the wrapper. Because the flag is cleared before Dispose, the native
    /// point survives and its pointer is returned. Releasing a non-owning wrapper throws, and a
    /// null argument returns a zero handle.
    /// </summary>
    internal static HandleRef swigRelease(ScanPoint_t obj) {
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
    /// Runs only if Dispose was never called. The disposing argument does not change what Dispose
    /// does.
    /// </summary>
    ~ScanPoint_t() {
      Dispose(false);
    }

    /// <summary>
    /// Suppressing finalization after cleanup stops the finalizer from running it again.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The lock guards against a finalizer and a caller disposing at once. The zero-handle check
    /// makes a repeated Dispose do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanPoint_t(swigCPtr);
          }
          // Non-owning wrappers also lose their pointer here, so GetHandle returns IntPtr.Zero
          // afterwards.
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
      }
    }

    public IntPtr GetHandle() {
      return swigCPtr.Handle;
    }

    /// <summary>
    /// Creates and owns a new native point.
    /// </summary>
    public ScanPoint_t() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_0(), true) {
    }

    /// <summary>
    /// Native copy of x into a new owned point. An error recorded by the native copy is thrown once
    /// the object exists.
    /// </summary>
    public ScanPoint_t(ScanPoint_t x) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_1(ScanPoint_t.getCPtr(x)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// Hands the position wrapper's pointer to the native setter, which can report an error that is
    /// rethrown below.
    /// </summary>
    public void Position(IDL.ALVETRO.Geometry.Position32i_t _Position) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_0(swigCPtr, IDL.ALVETRO.Geometry.Position32i_t.getCPtr(_Position));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The returned position does not own its pointer, so disposing it never frees native memory.
    /// </summary>
    public IDL.ALVETRO.Geometry.Position32i_t Position() {
      return new IDL.ALVETRO.Geometry.Position32i_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_1(swigCPtr), false);
    }

    /// <summary>
    /// Scalar setters pass the ushort directly (0 to 65535) and check no pending exception, unlike
    /// the object setter above.
    /// </summary>
    public void Intensity(ushort _Intensity) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_0(swigCPtr, _Intensity);
    }

    public ushort Intensity() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_1(swigCPtr);
    }

    public void Quality(ushort _Quality) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_0(swigCPtr, _Quality);
    }

    public ushort Quality() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_1(swigCPtr);
    }
  }

  /// <summary>
  /// Topic type for ScanPoint_t samples. Every override forwards to the native type object and
  /// works on raw IntPtr samples.
  /// </summary>
  public class ScanPoint_tPubSubType : FastDDS.TopicDataType {
    /// <summary>
    /// This class's own pointer. The base holds the upcast one, which is passed to its constructor
    /// below.
    /// </summary>
    private HandleRef swigCPtr;

    /// <summary>
    /// cMemoryOwn is stored by the base, and this class's Dispose relies on that inherited flag.
    /// </summary>
    internal ScanPoint_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(ScanPoint_tPubSubType obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(ScanPoint_tPubSubType obj) {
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
    /// Deletes the native topic type through this class's pointer and then calls base.Dispose. The
    /// inherited flag is already false by then, so the base sees nothing left to own.
    /// </summary>
    protected override void Dispose(bool disposing) {
      lock(this) {
        if (swigCPtr.Handle != IntPtr.Zero) {
          if (swigCMemOwn) {
            swigCMemOwn = false;
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public ScanPoint_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType(), true) {
    }

    /// <summary>
    /// Serializes the sample at data into payload, passing the representation as an int. False
    /// means it failed, and native exceptions are rethrown.
    /// </summary>
    public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Fills the sample at data from payload and returns false on failure.
    /// </summary>
    public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// Gives the serialized byte size of the sample at data for that representation.
    /// </summary>
    public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    }

    /// <summary>
    /// The compute_key overloads differ only in their source (payload or sample pointer) and in
    /// whether force_md5 is given. Each writes the key into ihandle.
    /// </summary>
    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
      bool ret = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    /// <summary>
    /// The pointer returned here has no managed owner, so release it through delete_data on this
    /// type.
    /// </summary>
    public override IntPtr create_data() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_create_data(swigCPtr);
    }

    public override void delete_data(IntPtr data) {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_delete_data(swigCPtr, data);
    }

    public override void register_type_object_representation() {
      csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_register_type_object_representation(swigCPtr);
    }

    public override bool is_bounded() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_bounded(swigCPtr);
    }

    /// <summary>
    /// The representation is passed as its int value, just as in serialize.
    /// </summary>
    public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    }

    /// <summary>
    /// Constructs a sample in memory supplied by the caller, and the result reports success.
    /// </summary>
    public override bool construct_sample(IntPtr memory) {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_construct_sample(swigCPtr, memory);
    }
  }

  /// <summary>
  /// Sequence of ScanPoint_t layered on _ScanPoint_tSeq. It keeps its own pointer and shares the
  /// inherited ownership flag with the base.
  /// </summary>
  public class ScanPoint_tSeq : _ScanPoint_tSeq {
    private HandleRef swigCPtr;

    internal ScanPoint_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(ScanPoint_tSeq obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(ScanPoint_tSeq obj) {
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
            csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanPoint_tSeq(swigCPtr);
          }
          swigCPtr = new HandleRef(null, IntPtr.Zero);
        }
        base.Dispose(disposing);
      }
    }

    public ScanPoint_tSeq() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_0(), true) {
    }

    /// <summary>
    /// The native constructor receives max unchanged.
    /// </summary>
    public ScanPoint_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_1(max), true) {
    }

    /// <summary>
    /// Copies other into a new owned sequence and rethrows any native copy error.
    /// </summary>
    public ScanPoint_tSeq(ScanPoint_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_2(ScanPoint_tSeq.getCPtr(other)), true) {
      if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    }

    /// <summary>
    /// The element count is a uint, the same type as the index that At takes.
    /// </summary>
    public uint Count() {
      return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tSeq_Count(swigCPtr);
    }

    /// <summary>
    /// Each call builds a new non-owning ScanPoint_t for element i, so disposing it never alters
    /// the sequence. Managed code does not check the index.
    /// </summary>
    public ScanPoint_t At(uint i) {
      return new ScanPoint_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanPoint_tSeq_At(swigCPtr, i), false);
    }
  }

}
