/*
 * Wraps two native Fast DDS topic types (an encoded JPG image and an encoded stereo image) and
 * their sequence containers, so managed code can register the types, serialize and deserialize
 * samples, and read sequences. Each class holds a native pointer in swigCPtr and forwards every
 * call to a matching entry point on csharp_fastdds_idlPINVOKE. The base classes share the
 * swigCMemOwn flag, which decides whether Dispose deletes the native object. Calls that check
 * SWIGPendingException rethrow native-side errors as managed exceptions right after the native
 * call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace IDL.bradanex.api {

/// <summary>
/// Adapter between Fast DDS and the native JPG image type. It overrides TopicDataType so each
/// operation the middleware calls (serialize, deserialize, key computation, sample allocation) goes
/// to the native type support object behind swigCPtr.
/// </summary>
public class EncodedJpgImage_tPubSubType : FastDDS.TopicDataType {
  /// <summary>
  /// Pointer to this class's native object. The base class keeps a separate upcast pointer to the
  /// same object.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by the upcast helper, because a base-class view of a
  /// native object can sit at a different address than the derived one. This class keeps the
  /// unconverted pointer for its own calls. HandleRef ties the pointer to this wrapper so the
  /// wrapper is not collected while a native call is using it.
  /// </summary>
  internal EncodedJpgImage_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null wrapper maps to a zero handle, so callers can pass null through to native code without
  /// a separate check.
  /// </summary>
  internal static HandleRef getCPtr(EncodedJpgImage_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. It throws if this wrapper does not own the memory.
  /// Otherwise it clears the flag before Dispose, so Dispose drops the handle without deleting the
  /// object, and returns the still-valid pointer. Null yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(EncodedJpgImage_tPubSubType obj) {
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
  /// The lock serializes concurrent disposal. The flag is cleared before the native delete, and the
  /// handle is then zeroed, so a second call skips straight to base.Dispose instead of deleting
  /// twice. A non-owning wrapper only forgets its pointer.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_EncodedJpgImage_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates a new native type support object that this wrapper owns, so Dispose deletes it.
  /// </summary>
  public EncodedJpgImage_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedJpgImage_tPubSubType(), true) {
  }

  /// <summary>
  /// Writes the native sample at data into payload. The representation enum is cast to int for
  /// marshalling. The bool result passes back what the native side returned.
  /// </summary>
  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    // Any exception raised on the native side during the call is rethrown here, so the caller
    // never gets a result from a failed call.
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The reverse of serialize: fills the native sample at data from payload. Both data and payload
  /// must refer to live native memory.
  /// </summary>
  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Unlike serialize, this returns the native value without checking for a pending native
  /// exception.
  /// </summary>
  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Payload-based key computation. force_md5 is passed through unchanged, and ihandle receives the
  /// result through its native pointer.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as the overload above, but without force_md5, so the native side applies its own default.
  /// </summary>
  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Computes the key from an in-memory sample instead of a serialized payload.
  /// </summary>
  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The in-memory variant without force_md5.
  /// </summary>
  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Allocates a native sample and returns a raw pointer. Managed code does not track it, so it
  /// must be freed with delete_data on this same type.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Frees a sample obtained from create_data. Passing any other pointer gives the native side
  /// memory it did not allocate.
  /// </summary>
  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_delete_data(swigCPtr, data);
  }

  /// <summary>
  /// Forwards the type-object registration request to the native type support object.
  /// </summary>
  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_register_type_object_representation(swigCPtr);
  }

  /// <summary>
  /// The results of is_bounded, is_plain and construct_sample come straight from the native type.
  /// None of them checks for a pending exception.
  /// </summary>
  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  /// <summary>
  /// Builds a sample in caller-provided memory at memory. The caller still owns that memory.
  /// </summary>
  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

/// <summary>
/// Managed view of a native sequence of JPG image samples. It offers construction, Count and
/// indexed access, and uses the same pointer, ownership and disposal rules as the type-support
/// class above.
/// </summary>
public class EncodedJpgImage_tSeq : _EncodedJpgImage_tSeq {
  private HandleRef swigCPtr;

  /// <summary>
  /// As with the type-support class, the base receives the upcast pointer while this class keeps
  /// the derived pointer.
  /// </summary>
  internal EncodedJpgImage_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncodedJpgImage_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Same ownership-transfer rules as the type-support class: throws when not owned, otherwise
  /// returns the pointer without deleting it.
  /// </summary>
  internal static HandleRef swigRelease(EncodedJpgImage_tSeq obj) {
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
  /// Uses the same guarded, idempotent disposal as the type-support class.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_EncodedJpgImage_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Creates an empty native sequence owned by this wrapper.
  /// </summary>
  public EncodedJpgImage_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedJpgImage_tSeq__SWIG_0(), true) {
  }

  /// <summary>
  /// Passes max to the native constructor as an int. Any handling of negative values happens on the
  /// native side.
  /// </summary>
  public EncodedJpgImage_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedJpgImage_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies another sequence into a new owned native sequence. A null other becomes a zero handle
  /// through getCPtr. A native failure during the copy is rethrown before the new object is used.
  /// </summary>
  public EncodedJpgImage_tSeq(EncodedJpgImage_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedJpgImage_tSeq__SWIG_2(EncodedJpgImage_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The element count is read from the native sequence on every call, so it reflects changes made
  /// on the native side.
  /// </summary>
  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The returned wrapper is built with cMemoryOwn false, so disposing it never frees the element.
  /// The element's memory stays with the native sequence, so keep the sequence alive while using
  /// the element.
  /// </summary>
  public EncodedJpgImage_t At(uint i) {
    EncodedJpgImage_t ret = new EncodedJpgImage_t(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedJpgImage_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

/// <summary>
/// Counterpart of the JPG adapter for the stereo image type. Every override forwards to the
/// stereo-specific native entry points, with the same pending-exception checks and ownership rules.
/// </summary>
public class EncodedStereoImage_tPubSubType : FastDDS.TopicDataType {
  private HandleRef swigCPtr;

  internal EncodedStereoImage_tPubSubType(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncodedStereoImage_tPubSubType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(EncodedStereoImage_tPubSubType obj) {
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
  /// Same disposal as above: clears ownership before deleting, then zeroes the handle so repeated
  /// calls are harmless.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_EncodedStereoImage_tPubSubType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public EncodedStereoImage_tPubSubType() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedStereoImage_tPubSubType(), true) {
  }

  /// <summary>
  /// Serializes a native stereo sample into payload and rethrows any pending native exception.
  /// </summary>
  public override bool serialize(IntPtr data, FastDDS.SerializedPayload_t payload, FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_serialize(swigCPtr, data, FastDDS.SerializedPayload_t.getCPtr(payload), (int)data_representation);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool deserialize(FastDDS.SerializedPayload_t payload, IntPtr data) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_deserialize(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), data);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override uint calculate_serialized_size(IntPtr data, FastDDS.DataRepresentationId_t data_representation) {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_calculate_serialized_size(swigCPtr, data, (int)data_representation);
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_0(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(FastDDS.SerializedPayload_t payload, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_1(swigCPtr, FastDDS.SerializedPayload_t.getCPtr(payload), FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle, bool force_md5) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_2(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle), force_md5);
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override bool compute_key(IntPtr data, FastDDS.InstanceHandle_t ihandle) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_3(swigCPtr, data, FastDDS.InstanceHandle_t.getCPtr(ihandle));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Pointers from create_data must be released only through delete_data on this stereo adapter.
  /// </summary>
  public override IntPtr create_data() {
    IntPtr ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_create_data(swigCPtr);
    return ret;
  }

  public override void delete_data(IntPtr data) {
    csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_delete_data(swigCPtr, data);
  }

  public override void register_type_object_representation() {
    csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_register_type_object_representation(swigCPtr);
  }

  public override bool is_bounded() {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_is_bounded(swigCPtr);
    return ret;
  }

  public override bool is_plain(FastDDS.DataRepresentationId_t data_representation) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_is_plain(swigCPtr, (int)data_representation);
    return ret;
  }

  public override bool construct_sample(IntPtr memory) {
    bool ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tPubSubType_construct_sample(swigCPtr, memory);
    return ret;
  }

}

/// <summary>
/// Sequence of stereo image samples, built like the JPG sequence: owned construction, Count, and
/// non-owning element access.
/// </summary>
public class EncodedStereoImage_tSeq : _EncodedStereoImage_tSeq {
  private HandleRef swigCPtr;

  internal EncodedStereoImage_tSeq(IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncodedStereoImage_tSeq obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(EncodedStereoImage_tSeq obj) {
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
          csharp_fastdds_idlPINVOKE.delete_bradanex_api_EncodedStereoImage_tSeq(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public EncodedStereoImage_tSeq() : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedStereoImage_tSeq__SWIG_0(), true) {
  }

  public EncodedStereoImage_tSeq(int max) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedStereoImage_tSeq__SWIG_1(max), true) {
  }

  /// <summary>
  /// Copies other into an owned native sequence. A native-side copy failure is rethrown as a
  /// managed exception.
  /// </summary>
  public EncodedStereoImage_tSeq(EncodedStereoImage_tSeq other) : this(csharp_fastdds_idlPINVOKE.new_bradanex_api_EncodedStereoImage_tSeq__SWIG_2(EncodedStereoImage_tSeq.getCPtr(other)), true) {
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public uint Count() {
    uint ret = csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tSeq_Count(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The element wrapper is created without ownership, so it must not outlive this sequence's
  /// native storage.
  /// </summary>
  public EncodedStereoImage_t At(uint i) {
    EncodedStereoImage_t ret = new EncodedStereoImage_t(csharp_fastdds_idlPINVOKE.bradanex_api_EncodedStereoImage_tSeq_At(swigCPtr, i), false);
    return ret;
  }

}

}
