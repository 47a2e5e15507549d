/*
 * Exposes a native vector of ViewStateKind values as a managed list: indexing, counting, copying,
 * ranges and enumeration each become a call through fastddsPINVOKE on the shared swigCPtr handle.
 * Element values cross the boundary as ushort and are cast back on reads. Calls that can fail
 * natively check SWIGPendingException afterwards and rethrow what was left pending. The nested
 * enumerator reads through the indexer and takes a snapshot of the count, so it can detect a
 * change in size but not a change to an element.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

public class ViewStateKindVector : IDisposable, IEnumerable, IEnumerable<ViewStateKind> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ViewStateKindVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ViewStateKindVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ViewStateKindVector obj) {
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

  ~ViewStateKindVector() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ViewStateKindVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

    /// <summary>
    /// Starts from an empty owned vector and appends each element through Add, so the input order
    /// is kept. A null sequence throws ArgumentNullException before anything is added, and an
    /// element that is not a ViewStateKind fails in the foreach cast.
    /// </summary>
    public ViewStateKindVector(IEnumerable c) : this() {
      if (c == null)
        throw new ArgumentNullException("c");
      foreach (ViewStateKind element in c) {
        this.Add(element);
      }
    }

    public ViewStateKindVector(IEnumerable<ViewStateKind> c) : this() {
      if (c == null)
        throw new ArgumentNullException("c");
      foreach (ViewStateKind element in c) {
        this.Add(element);
      }
    }

    public bool IsFixedSize {
      get {
        return false;
      }
    }

    public bool IsReadOnly {
      get {
        return false;
      }
    }

    public ViewStateKind this[int index]  {
      get {
        return getitem(index);
      }
      set {
        setitem(index, value);
      }
    }

    /// <summary>
    /// Reading casts the native uint capacity to int. Setting it rejects negatives and anything
    /// below the current size, for example 2 when Count is 3, and otherwise passes the value to
    /// reserve.
    /// </summary>
    public int Capacity {
      get {
        return (int)capacity();
      } 
      set {
        if (value < 0 || (uint)value < size())
          throw new ArgumentOutOfRangeException("Capacity");
        reserve((uint)value);
      }
    }

    public bool IsEmpty {
      get {
        return empty();
      }
    }

    public int Count {
      get {
        return (int)size();
      } 
    }

    public bool IsSynchronized {
      get {
        return false;
      }
    }

    public void CopyTo(ViewStateKind[] array)
    {
      CopyTo(0, array, 0, this.Count);
    }

    public void CopyTo(ViewStateKind[] array, int arrayIndex)
    {
      CopyTo(0, array, arrayIndex, this.Count);
    }

    /// <summary>
    /// All checks run before any element is copied, so a failing call leaves array unchanged. For
    /// example, with Count 5, index 3 and count 3 gives 6 &gt; 5 and throws. Each element is read
    /// with getitemcopy into array slots arrayIndex onward.
    /// </summary>
    public void CopyTo(int index, ViewStateKind[] array, int arrayIndex, int count)
    {
      if (array == null)
        throw new ArgumentNullException("array");
      if (index < 0)
        throw new ArgumentOutOfRangeException("index", "Value is less than zero");
      if (arrayIndex < 0)
        throw new ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
      if (count < 0)
        throw new ArgumentOutOfRangeException("count", "Value is less than zero");
      if (array.Rank > 1)
        throw new ArgumentException("Multi dimensional array.", "array");
      if (index+count > this.Count || arrayIndex+count > array.Length)
        throw new ArgumentException("Number of elements to copy is too large.");
      for (int i=0; i<count; i++)
        array.SetValue(getitemcopy(index+i), arrayIndex+i);
    }

    /// <summary>
    /// The array is sized from Count first, so an empty vector gives a zero-length array and CopyTo
    /// copies nothing.
    /// </summary>
    public ViewStateKind[] ToArray() {
      ViewStateKind[] array = new ViewStateKind[this.Count];
      this.CopyTo(array);
      return array;
    }

    IEnumerator<ViewStateKind> IEnumerable<ViewStateKind>.GetEnumerator() {
      return new ViewStateKindVectorEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new ViewStateKindVectorEnumerator(this);
    }

    public ViewStateKindVectorEnumerator GetEnumerator() {
      return new ViewStateKindVectorEnumerator(this);
    }

    // Type-safe enumerator
    /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
    /// whenever the collection is modified. This has been done for changes in the size of the
    /// collection but not when one of the elements of the collection is modified as it is a bit
    /// tricky to detect unmanaged code that modifies the collection under our feet.
    public sealed class ViewStateKindVectorEnumerator : IEnumerator, IEnumerator<ViewStateKind>
    {
      private ViewStateKindVector collectionRef;
      private int currentIndex;
      private object currentObject;
      /// <summary>
      /// Count taken at construction; MoveNext and Reset compare the live Count with it to detect a
      /// change in size.
      /// </summary>
      private int currentSize;

      public ViewStateKindVectorEnumerator(ViewStateKindVector collection) {
        collectionRef = collection;
        currentIndex = -1;
        currentObject = null;
        currentSize = collectionRef.Count;
      }

      // Type-safe iterator Current
      public ViewStateKind Current {
        get {
          if (currentIndex == -1)
            throw new InvalidOperationException("Enumeration not started.");
          if (currentIndex > currentSize - 1)
            throw new InvalidOperationException("Enumeration finished.");
          if (currentObject == null)
            throw new InvalidOperationException("Collection modified.");
          return (ViewStateKind)currentObject;
        }
      }

      // IEnumerator.Current
      object IEnumerator.Current {
        get {
          return Current;
        }
      }

      // Type-safe iterator MoveNext
      public bool MoveNext() {
        // A move succeeds only when another index exists and the size still equals the snapshot.
        // Example: snapshot 2 and the live count is now 3 gives false even at index 0, and
        // currentObject is cleared.
        int size = collectionRef.Count;
        bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
        if (moveOkay) {
          currentIndex++;
          currentObject = collectionRef[currentIndex];
        } else {
          currentObject = null;
        }
        return moveOkay;
      }

      // Type-safe iterator Reset
      public void Reset() {
        currentIndex = -1;
        currentObject = null;
        if (collectionRef.Count != currentSize) {
          throw new InvalidOperationException("Collection modified.");
        }
      }

      public void Dispose() {
        currentIndex = -1;
        currentObject = null;
      }
    }

  public ViewStateKindVector() : this(fastddsPINVOKE.new_ViewStateKindVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Builds a new owned vector from other's handle; a null other passes a zero handle, and any
  /// error the native side left pending is rethrown.
  /// </summary>
  public ViewStateKindVector(ViewStateKindVector other) : this(fastddsPINVOKE.new_ViewStateKindVector__SWIG_1(ViewStateKindVector.getCPtr(other)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void Clear() {
    fastddsPINVOKE.ViewStateKindVector_Clear(swigCPtr);
  }

  /// <summary>
  /// The value is cast to ushort for the native call; getitem and getitemcopy cast it back to
  /// ViewStateKind.
  /// </summary>
  public void Add(ViewStateKind x) {
    fastddsPINVOKE.ViewStateKindVector_Add(swigCPtr, (ushort)x);
  }

  private uint size() {
    uint ret = fastddsPINVOKE.ViewStateKindVector_size(swigCPtr);
    return ret;
  }

  private bool empty() {
    bool ret = fastddsPINVOKE.ViewStateKindVector_empty(swigCPtr);
    return ret;
  }

  private uint capacity() {
    uint ret = fastddsPINVOKE.ViewStateKindVector_capacity(swigCPtr);
    return ret;
  }

  private void reserve(uint n) {
    fastddsPINVOKE.ViewStateKindVector_reserve(swigCPtr, n);
  }

  public ViewStateKindVector(int capacity) : this(fastddsPINVOKE.new_ViewStateKindVector__SWIG_2(capacity), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  private ViewStateKind getitemcopy(int index) {
    ViewStateKind ret = (ViewStateKind)fastddsPINVOKE.ViewStateKindVector_getitemcopy(swigCPtr, index);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private ViewStateKind getitem(int index) {
    ViewStateKind ret = (ViewStateKind)fastddsPINVOKE.ViewStateKindVector_getitem(swigCPtr, index);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, ViewStateKind val) {
    fastddsPINVOKE.ViewStateKindVector_setitem(swigCPtr, index, (ushort)val);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(ViewStateKindVector values) {
    fastddsPINVOKE.ViewStateKindVector_AddRange(swigCPtr, ViewStateKindVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The returned vector owns the native result; a zero pointer yields null. A pending native error
  /// is still checked and thrown after the wrapper is built.
  /// </summary>
  public ViewStateKindVector GetRange(int index, int count) {
    IntPtr cPtr = fastddsPINVOKE.ViewStateKindVector_GetRange(swigCPtr, index, count);
    ViewStateKindVector ret = (cPtr == IntPtr.Zero) ? null : new ViewStateKindVector(cPtr, true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, ViewStateKind x) {
    fastddsPINVOKE.ViewStateKindVector_Insert(swigCPtr, index, (ushort)x);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, ViewStateKindVector values) {
    fastddsPINVOKE.ViewStateKindVector_InsertRange(swigCPtr, index, ViewStateKindVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    fastddsPINVOKE.ViewStateKindVector_RemoveAt(swigCPtr, index);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    fastddsPINVOKE.ViewStateKindVector_RemoveRange(swigCPtr, index, count);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Static, so no existing vector is touched. The result owns its native memory, or is null when
  /// the native call returns a zero pointer.
  /// </summary>
  public static ViewStateKindVector Repeat(ViewStateKind value, int count) {
    IntPtr cPtr = fastddsPINVOKE.ViewStateKindVector_Repeat((ushort)value, count);
    ViewStateKindVector ret = (cPtr == IntPtr.Zero) ? null : new ViewStateKindVector(cPtr, true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Reverse() {
    fastddsPINVOKE.ViewStateKindVector_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    fastddsPINVOKE.ViewStateKindVector_Reverse__SWIG_1(swigCPtr, index, count);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, ViewStateKindVector values) {
    fastddsPINVOKE.ViewStateKindVector_SetRange(swigCPtr, index, ViewStateKindVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
