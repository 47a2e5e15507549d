/*
 * Standalone disposable wrapper around a native type-information object, with a finalizer so an
 * owned native object is still deleted if Dispose is never called. Dispose(true) suppresses
 * finalization after an explicit release. Both paths run the same locked check, which deletes only
 * when owned and then zeroes the handle.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class TypeInformation : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal TypeInformation(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(TypeInformation obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(TypeInformation obj) {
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

  ~TypeInformation() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_TypeInformation(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public TypeInformation() : this(fastddsPINVOKE.new_TypeInformation__SWIG_0(), true) {
  }

  public TypeInformation(TypeInformation x) : this(fastddsPINVOKE.new_TypeInformation__SWIG_1(TypeInformation.getCPtr(x)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Equality is decided natively on the two objects, and a null argument is passed as a zero
  /// handle. This overloads Object.Equals rather than overriding it, so comparisons typed as object
  /// still use reference equality.
  /// </summary>
  public bool Equals(TypeInformation s1) {
    return fastddsPINVOKE.TypeInformation_Equals(swigCPtr, TypeInformation.getCPtr(s1));
  }

}

}
