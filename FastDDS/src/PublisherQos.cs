/*
 * Wraps a native publisher QoS object and exposes its individual policies as getter and setter
 * method pairs. Each getter returns a non-owning policy wrapper around the native pointer. Each
 * setter passes the given policy's handle to native code and rethrows any pending native error.
 * The native object is deleted only when this wrapper owns it, either on Dispose or from the
 * finalizer.
 */
namespace FastDDS {
public class PublisherQos : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; subclasses can read and clear it.
  /// </summary>
  protected bool swigCMemOwn;

  internal PublisherQos(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(PublisherQos obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Transfers ownership and throws if it is not held. The flag is cleared so Dispose zeroes the
  /// handle without deleting.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(PublisherQos obj) {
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

  /// <summary>
  /// Runs only when Dispose was not called, because Dispose suppresses finalization.
  /// </summary>
  ~PublisherQos() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// lock(this) serializes Dispose with the finalizer. A zero handle makes repeated calls no-ops,
  /// and ownership is cleared before the delete so the delete happens at most once.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_PublisherQos(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates an owned native object, freed by Dispose or finalization.
  /// </summary>
  public PublisherQos() : this(fastddsPINVOKE.new_PublisherQos(), true) {
  }

  /// <summary>
  /// Non-owning view: disposing the returned policy leaves this QoS's native data intact.
  /// </summary>
  public PresentationQosPolicy presentation() {
    PresentationQosPolicy tmp = new PresentationQosPolicy(fastddsPINVOKE.PublisherQos_presentation__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  /// <summary>
  /// Hands the policy's handle to the native setter; a pending native error is rethrown.
  /// </summary>
  public void presentation(PresentationQosPolicy presentation) {
    fastddsPINVOKE.PublisherQos_presentation__SWIG_1(swigCPtr, PresentationQosPolicy.getCPtr(presentation));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PartitionQosPolicy partition() {
    PartitionQosPolicy tmp = new PartitionQosPolicy(fastddsPINVOKE.PublisherQos_partition__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  public void partition(PartitionQosPolicy partition) {
    fastddsPINVOKE.PublisherQos_partition__SWIG_1(swigCPtr, PartitionQosPolicy.getCPtr(partition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public GroupDataQosPolicy group_data() {
    GroupDataQosPolicy tmp = new GroupDataQosPolicy(fastddsPINVOKE.PublisherQos_group_data__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  public void group_data(GroupDataQosPolicy group_data) {
    fastddsPINVOKE.PublisherQos_group_data__SWIG_1(swigCPtr, GroupDataQosPolicy.getCPtr(group_data));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public EntityFactoryQosPolicy entity_factory() {
    EntityFactoryQosPolicy tmp = new EntityFactoryQosPolicy(fastddsPINVOKE.PublisherQos_entity_factory__SWIG_0(swigCPtr), false);
    return tmp; 
  }

  public void entity_factory(EntityFactoryQosPolicy entity_factory) {
    fastddsPINVOKE.PublisherQos_entity_factory__SWIG_1(swigCPtr, EntityFactoryQosPolicy.getCPtr(entity_factory));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}
}
