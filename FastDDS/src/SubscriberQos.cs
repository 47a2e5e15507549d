/*
 * Manages a native QoS object through a HandleRef and an ownership flag, and exposes four policies
 * as getter/setter method pairs. An object built with the public constructor owns its native
 * memory and deletes it in Dispose or the finalizer; swigRelease hands that ownership away
 * instead. Getters return wrappers flagged as non-owning, and setters rethrow any exception left
 * pending by the native call.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SubscriberQos : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must delete the native object; it is cleared before the delete or
  /// the release, so the delete can run at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal SubscriberQos(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SubscriberQos obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives up ownership: it throws if the object is not owned, otherwise it clears the flag so
  /// Dispose zeroes the handle without deleting, and returns the saved handle.
  /// </summary>
  internal static HandleRef swigRelease(SubscriberQos obj) {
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

  ~SubscriberQos() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }


  protected virtual void Dispose(bool disposing) {
    // The lock plus the zero-handle check make a second Dispose do nothing, whether it comes from
    // Dispose() or from swigRelease.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_SubscriberQos(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public SubscriberQos() : this(fastddsPINVOKE.new_SubscriberQos(), true) {
  }

  public PresentationQosPolicy presentation() {
    // Passes false as the ownership flag of the returned wrapper, so this wrapper is not
    // registered as its owner.
    return new PresentationQosPolicy(fastddsPINVOKE.SubscriberQos_presentation__SWIG_0(swigCPtr), false);
  }

  public void presentation(PresentationQosPolicy presentation) {
    fastddsPINVOKE.SubscriberQos_presentation__SWIG_1(swigCPtr, PresentationQosPolicy.getCPtr(presentation));
    // If the native setter left an exception pending in SWIGPendingException, it is retrieved and
    // thrown here, so a failed assignment surfaces to the caller.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public PartitionQosPolicy partition() {
    return new PartitionQosPolicy(fastddsPINVOKE.SubscriberQos_partition__SWIG_0(swigCPtr), false);
  }

  public void partition(PartitionQosPolicy partition) {
    fastddsPINVOKE.SubscriberQos_partition__SWIG_1(swigCPtr, PartitionQosPolicy.getCPtr(partition));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public GroupDataQosPolicy group_data() {
    return new GroupDataQosPolicy(fastddsPINVOKE.SubscriberQos_group_data__SWIG_0(swigCPtr), false);
  }

  public void group_data(GroupDataQosPolicy group_data) {
    fastddsPINVOKE.SubscriberQos_group_data__SWIG_1(swigCPtr, GroupDataQosPolicy.getCPtr(group_data));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public EntityFactoryQosPolicy entity_factory() {
    return new EntityFactoryQosPolicy(fastddsPINVOKE.SubscriberQos_entity_factory__SWIG_0(swigCPtr), false);
  }

  public void entity_factory(EntityFactoryQosPolicy entity_factory) {
    fastddsPINVOKE.SubscriberQos_entity_factory__SWIG_1(swigCPtr, EntityFactoryQosPolicy.getCPtr(entity_factory));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
