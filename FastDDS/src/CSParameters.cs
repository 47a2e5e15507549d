/*
 * Wraps four native parameter structures in managed classes. Each class holds a handle to its
 * native object and forwards every field access and constructor to an entry point in
 * fastddsPINVOKE. Each class gives the Parameter_t base an upcast pointer and keeps its own
 * pointer for calls specific to its type. Ownership is tracked by swigCMemOwn: the public
 * constructors create objects the wrapper owns and must delete, while the internal constructor can
 * wrap a pointer without owning it. Property getters that return nested structures give back
 * wrappers that do not own their native object.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class ParameterDomainId_t : Parameter_t {
  /// <summary>
  /// Pointer to this type's native object, used for all of this class's own native calls; Dispose
  /// sets it to a zero handle.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer as converted by the upcast call, while this class keeps the
  /// unconverted one.
  /// </summary>
  internal ParameterDomainId_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterDomainId_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterDomainId_t obj) {
    // A null wrapper yields a zero handle instead of throwing, so a native call receives a null
    // pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object over to the caller: it throws unless this wrapper owns the object.
  /// Clearing the flag before Dispose makes Dispose drop the handle without deleting, so the
  /// returned pointer stays valid.
  /// </summary>
  internal static HandleRef swigRelease(ParameterDomainId_t obj) {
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
  /// The lock serialises disposals on one instance. The zero-handle check makes repeat calls skip
  /// the delete, but base.Dispose still runs every time.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // Cleared before the delete so that a later Dispose cannot delete the same native object
          // twice.
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParameterDomainId_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Reads and writes the native field directly; the managed object keeps no copy of the value.
  /// </summary>
  public uint domain_id {
    set {
      fastddsPINVOKE.ParameterDomainId_t_domain_id_set(swigCPtr, value);
    } 
    get {
      return fastddsPINVOKE.ParameterDomainId_t_domain_id_get(swigCPtr);
    } 
  }

  public ParameterDomainId_t() : this(fastddsPINVOKE.new_ParameterDomainId_t__SWIG_0(), true) {
  }

  /// <summary>
  /// The enum is cast to its 16-bit value for the native constructor; in_length is passed through
  /// unchanged.
  /// </summary>
  public ParameterDomainId_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterDomainId_t__SWIG_1((ushort)pid, in_length), true) {
  }

}

public class ParameterEntityId_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterEntityId_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterEntityId_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterEntityId_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterEntityId_t obj) {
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
          fastddsPINVOKE.delete_ParameterEntityId_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public EntityId_t entityId {
    set {
      // The value's handle is passed to the native setter; a null value becomes a zero pointer
      // through getCPtr.
      fastddsPINVOKE.ParameterEntityId_t_entityId_set(swigCPtr, EntityId_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterEntityId_t_entityId_get(swigCPtr);
      // The returned EntityId_t is built with cMemoryOwn false, so disposing it deletes nothing;
      // its pointer comes from this parent object.
      return (cPtr == IntPtr.Zero) ? null : new EntityId_t(cPtr, false);
    } 
  }

  public ParameterEntityId_t() : this(fastddsPINVOKE.new_ParameterEntityId_t__SWIG_0(), true) {
  }

  public ParameterEntityId_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterEntityId_t__SWIG_1((ushort)pid, in_length), true) {
  }

}

public class ParameterGuid_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterGuid_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterGuid_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterGuid_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterGuid_t obj) {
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
          fastddsPINVOKE.delete_ParameterGuid_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public GUID_t guid {
    set {
      fastddsPINVOKE.ParameterGuid_t_guid_set(swigCPtr, GUID_t.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterGuid_t_guid_get(swigCPtr);
      // Same non-owning wrapper as the entityId getter: disposing the returned GUID_t leaves the
      // native data in place.
      return (cPtr == IntPtr.Zero) ? null : new GUID_t(cPtr, false);
    } 
  }

  public ParameterGuid_t() : this(fastddsPINVOKE.new_ParameterGuid_t__SWIG_0(), true) {
  }

  public ParameterGuid_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterGuid_t__SWIG_1((ushort)pid, in_length), true) {
  }

  public ParameterGuid_t(ParameterId_t pid, ushort in_length, GUID_t guidin) : this(fastddsPINVOKE.new_ParameterGuid_t__SWIG_2((ushort)pid, in_length, GUID_t.getCPtr(guidin)), true) {
    // The native call can record an exception instead of returning an error; it is rethrown here
    // after the base and this constructor have already run.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public ParameterGuid_t(ParameterId_t pid, ushort in_length, InstanceHandle_t iH) : this(fastddsPINVOKE.new_ParameterGuid_t__SWIG_3((ushort)pid, in_length, InstanceHandle_t.getCPtr(iH)), true) {
    // Same pending-exception check as the GUID_t overload, after the native constructor has built
    // the object from the instance handle.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

public class ParameterIP4Address_t : Parameter_t {
  private HandleRef swigCPtr;

  internal ParameterIP4Address_t(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ParameterIP4Address_t_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParameterIP4Address_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParameterIP4Address_t obj) {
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
          fastddsPINVOKE.delete_ParameterIP4Address_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Exposed only as an opaque pointer wrapper with no managed way to read the bytes here;
  /// setIP4Address writes the octets.
  /// </summary>
  public SWIGTYPE_p_unsigned_char address {
    set {
      fastddsPINVOKE.ParameterIP4Address_t_address_set(swigCPtr, SWIGTYPE_p_unsigned_char.getCPtr(value));
    } 
    get {
      IntPtr cPtr = fastddsPINVOKE.ParameterIP4Address_t_address_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_unsigned_char(cPtr, false);
    } 
  }

  public ParameterIP4Address_t() : this(fastddsPINVOKE.new_ParameterIP4Address_t__SWIG_0(), true) {
  }

  public ParameterIP4Address_t(ParameterId_t pid, ushort in_length) : this(fastddsPINVOKE.new_ParameterIP4Address_t__SWIG_1((ushort)pid, in_length), true) {
  }

  /// <summary>
  /// The four octets go to the native setter in argument order, o1 first.
  /// </summary>
  public void setIP4Address(byte o1, byte o2, byte o3, byte o4) {
    fastddsPINVOKE.ParameterIP4Address_t_setIP4Address(swigCPtr, o1, o2, o3, o4);
  }

}

}
