/*
 * Exposes a native resource limits policy, which sits under Parameter_t, as five integer
 * properties. Every get and set calls native code through fastddsPINVOKE with this level's handle.
 * The wrapper stores no values of its own, so a value read back is whatever the native side holds.
 */
namespace FastDDS {

public class ResourceLimitsQosPolicy : Parameter_t {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  /// <summary>
  /// Parameter_t receives the pointer converted by ResourceLimitsQosPolicy_SWIGUpcast, while the
  /// properties below use the pointer kept here unconverted.
  /// </summary>
  internal ResourceLimitsQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.ResourceLimitsQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(ResourceLimitsQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(ResourceLimitsQosPolicy obj) {
    if (obj != null) {
      // Only an owning wrapper may give its pointer away; after the flag is cleared, Dispose
      // zeroes the handle and skips the native delete.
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

  /// <summary>
  /// Zeroes this level's handle before base.Dispose runs, so any property used afterwards passes a
  /// zero handle to native code.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ResourceLimitsQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// No range check happens here: for example, setting max_samples to -1 passes -1 unchanged to
  /// ResourceLimitsQosPolicy_max_samples_set.
  /// </summary>
  public int max_samples {
    set {
      fastddsPINVOKE.ResourceLimitsQosPolicy_max_samples_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.ResourceLimitsQosPolicy_max_samples_get(swigCPtr);
    }
  }

  /// <summary>
  /// Each access is a separate native call, so reading this property twice makes two calls and can
  /// see a value changed natively in between.
  /// </summary>
  public int max_instances {
    set {
      fastddsPINVOKE.ResourceLimitsQosPolicy_max_instances_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.ResourceLimitsQosPolicy_max_instances_get(swigCPtr);
    }
  }

  public int max_samples_per_instance {
    set {
      fastddsPINVOKE.ResourceLimitsQosPolicy_max_samples_per_instance_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.ResourceLimitsQosPolicy_max_samples_per_instance_get(swigCPtr);
    }
  }

  /// <summary>
  /// Like the other limits, this value is read and written on every access and never cached in the
  /// wrapper.
  /// </summary>
  public int allocated_samples {
    set {
      fastddsPINVOKE.ResourceLimitsQosPolicy_allocated_samples_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.ResourceLimitsQosPolicy_allocated_samples_get(swigCPtr);
    }
  }

  public int extra_samples {
    set {
      fastddsPINVOKE.ResourceLimitsQosPolicy_extra_samples_set(swigCPtr, value);
    }
    get {
      return fastddsPINVOKE.ResourceLimitsQosPolicy_extra_samples_get(swigCPtr);
    }
  }

}

}
