/*
 * Wraps a native GUID object behind a handle and forwards every member to fastddsPINVOKE calls.
 * The wrapper records whether it owns the native object. The finalizer, Dispose and swigRelease
 * all go through Dispose(bool), which deletes the native object only when owned and then zeroes
 * the handle. Equality, hashing and ToString are answered by the native side, and operator ==
 * screens out null and identical references before asking it. Field getters and
 * get_instance_handle return wrappers created with ownership false.
 */
namespace FastDDS {
using System;
using System.Runtime.InteropServices;

public class GUID_t : IDisposable, IEquatable<GUID_t> {
  /// <summary>
  /// Handle to the native object; it is replaced by a zero handle after disposal.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when disposing this wrapper must delete the native object.
  /// </summary>
  protected bool swigCMemOwn;

  internal GUID_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(GUID_t obj) {
    // A null wrapper maps to a zero handle, so the native call receives a null pointer instead of
    // this method throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller. The flag is cleared before Dispose, so Dispose zeroes
  /// the handle without deleting anything, and the handle captured beforehand is returned. A
  /// non-owning wrapper throws ApplicationException.
  /// </summary>
  internal static HandleRef swigRelease(GUID_t obj) {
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

  ~GUID_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The flag is cleared before the delete and the handle is zeroed after it. A second Dispose or
    // a later finalizer run then finds a zero handle and does nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_GUID_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public override Boolean Equals(Object obj)
  {
    // Any object that is not a GUID_t, including null, is unequal; otherwise the native comparison
    // decides.
    if (obj is GUID_t other) {
      return Equals(other);
    }
    else {
      return false;
    }
  }

  public override String ToString()
  {
    return get_string();
  }

  public override int GetHashCode()
  {
    // Delegated to the native get_hash, just as Equals is delegated to the native comparison.
    return get_hash();
  }

  public static Boolean operator == (GUID_t g1, GUID_t g2)
  {
    // If both are null, or both are same instance, return true
    if ((object)g1 == (object)g2)
    {
      return true;
    }

    // If one is null, but not both
    if (g1 is null || g2 is null)
    {
      return false;
    }

    return g1.Equals(g2);
  }

  public static Boolean operator != (GUID_t g1, GUID_t g2)
  {
    return !(g1 == g2);
  }

  public GuidPrefix_t guidPrefix {
    set {
      fastddsPINVOKE.GUID_t_guidPrefix_set(swigCPtr, GuidPrefix_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.GUID_t_guidPrefix_get(swigCPtr);
      // A zero pointer from native yields null; otherwise the prefix is wrapped with ownership
      // false.
      return (cPtr == IntPtr.Zero) ? null : new GuidPrefix_t(cPtr, false);
    } 
  }

  public EntityId_t entityId {
    set {
      fastddsPINVOKE.GUID_t_entityId_set(swigCPtr, EntityId_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.GUID_t_entityId_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public GUID_t() : this(fastddsPINVOKE.new_GUID_t__SWIG_0(), true) {
  }

  public GUID_t(GuidPrefix_t guid_prefix, uint id) : this(fastddsPINVOKE.new_GUID_t__SWIG_1(GuidPrefix_t.getCPtr(guid_prefix), id), true) {
    // An error raised during native construction is held as a pending exception and rethrown here.
    // At that point the wrapper already exists with ownership true.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public GUID_t(GuidPrefix_t guid_prefix, EntityId_t entity_id) : this(fastddsPINVOKE.new_GUID_t__SWIG_2(GuidPrefix_t.getCPtr(guid_prefix), EntityId_t.getCPtr(entity_id)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool is_on_same_host_as(GUID_t other_guid) {
    bool ret = fastddsPINVOKE.GUID_t_is_on_same_host_as(swigCPtr, GUID_t.getCPtr(other_guid));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool is_from_this_host() {
    return fastddsPINVOKE.GUID_t_is_from_this_host(swigCPtr);
  }

  public bool is_on_same_process_as(GUID_t other_guid) {
    bool ret = fastddsPINVOKE.GUID_t_is_on_same_process_as(swigCPtr, GUID_t.getCPtr(other_guid));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool is_from_this_process() {
    return fastddsPINVOKE.GUID_t_is_from_this_process(swigCPtr);
  }

  public bool is_builtin() {
    return fastddsPINVOKE.GUID_t_is_builtin(swigCPtr);
  }

  public static GUID_t unknown() {
    // The native result is wrapped with ownership true, so disposing this wrapper deletes it.
    return new GUID_t(fastddsPINVOKE.GUID_t_unknown(), true);
  }

  public InstanceHandle_t get_instance_handle() {
    // Wrapped with ownership false and without the zero-pointer check the field getters make.
    return new InstanceHandle_t(fastddsPINVOKE.GUID_t_get_instance_handle(swigCPtr), false);
  }

  public bool Equals(GUID_t other) {
    // A null other is passed as a zero handle. Any pending native exception is thrown before the
    // result is returned.
    bool ret = fastddsPINVOKE.GUID_t_Equals(swigCPtr, GUID_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public String get_string() {
    return fastddsPINVOKE.GUID_t_get_string(swigCPtr);
  }

  public int get_hash() {
    return fastddsPINVOKE.GUID_t_get_hash(swigCPtr);
  }

}

}
