/*
 * Wraps a native LivelinessQosPolicy, a Parameter_t subtype, and exposes its kind and two
 * Duration_t fields. Construction hands the upcast pointer to the base and keeps the derived one.
 * Disposal deletes through the derived pointer when owned, then defers to the base, which finds
 * ownership already cleared.
 */
namespace FastDDS {

public class LivelinessQosPolicy : Parameter_t {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal LivelinessQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.LivelinessQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(LivelinessQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Moves ownership to the caller. It throws ApplicationException if this wrapper never owned the
  /// pointer. Otherwise it returns the derived handle after Dispose has zeroed both the derived and
  /// base handles without deleting.
  /// </summary>
  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(LivelinessQosPolicy obj) {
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

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_LivelinessQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  public LivelinessQosPolicyKind kind {
    set {
      // The enum is sent as its int value and read back with an unchecked cast, so an int with no
      // named member passes through in both directions.
      fastddsPINVOKE.LivelinessQosPolicy_kind_set(swigCPtr, (int)value);
    }
    get {
      return (LivelinessQosPolicyKind)fastddsPINVOKE.LivelinessQosPolicy_kind_get(swigCPtr);
    }
  }

  public Duration_t lease_duration {
    set {
      fastddsPINVOKE.LivelinessQosPolicy_lease_duration_set(swigCPtr, Duration_t.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.LivelinessQosPolicy_lease_duration_get(swigCPtr);
      // A zero native pointer comes back as null; any other pointer gets a Duration_t created with
      // cMemoryOwn false.
      return (cPtr == global::System.IntPtr.Zero) ? null : new Duration_t(cPtr, false);
    }
  }

  public Duration_t announcement_period {
    set {
      fastddsPINVOKE.LivelinessQosPolicy_announcement_period_set(swigCPtr, Duration_t.getCPtr(value));
    }
    get {
      global::System.IntPtr cPtr = fastddsPINVOKE.LivelinessQosPolicy_announcement_period_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new Duration_t(cPtr, false);
    }
  }

}

}
