/*
 * Wraps a native ParticipantBuiltinTopicData and exposes its guid and participant_name fields as
 * properties. Getters return new GUID_t and fixed_string_255 wrappers built with ownership false,
 * or null for a zero pointer. Setters pass the given wrapper's handle down. The object itself is
 * built only from an existing pointer and is deleted on Dispose or finalization only when owned.
 */
namespace FastDDS {

public class ParticipantBuiltinTopicData : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ParticipantBuiltinTopicData(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ParticipantBuiltinTopicData obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ParticipantBuiltinTopicData obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~ParticipantBuiltinTopicData() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParticipantBuiltinTopicData(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public GUID_t guid {
    set {
      // The value is passed by handle, and this wrapper keeps no reference to it afterwards.
      fastddsPINVOKE.ParticipantBuiltinTopicData_guid_set(swigCPtr, GUID_t.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.ParticipantBuiltinTopicData_guid_get(swigCPtr);
      // Each read constructs a new GUID_t with false for ownership, so comparing two reads by
      // reference gives false.
      return (cPtr == global::System.IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    }
  }

  public fixed_string_255 participant_name {
    set {
      fastddsPINVOKE.ParticipantBuiltinTopicData_participant_name_set(swigCPtr, fixed_string_255.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.ParticipantBuiltinTopicData_participant_name_get(swigCPtr);
      // Follows the same pattern as guid: a zero pointer gives null, and any other pointer gives a
      // new wrapper passed false for ownership.
      return (cPtr == global::System.IntPtr.Zero) ? null : new fixed_string_255(cPtr, false);
    }
  }

}

}
