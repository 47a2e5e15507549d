/*
 * Presents a native vector of DataWriter pointers as an IList<DataWriter>, with every read and
 * write going through fastddsPINVOKE calls on the wrapped handle. Ownership and disposal use the
 * same flag-and-zero-handle scheme as the other wrappers. The public constructors, GetRange and
 * Repeat produce vectors this code owns, while element access wraps each returned pointer without
 * ownership. Capacity, CopyTo, ToArray and the enumerator are built on the private size, capacity,
 * reserve, getitem and getitemcopy helpers. The nested enumerator detects insertions or removals
 * by comparing the live Count with the count taken when it was created.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

public class DataWriterVector : global::System.IDisposable, global::System.Collections.IEnumerable, global::System.Collections.Generic.IList<DataWriter>
 {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// When set, Dispose deletes the native vector; element wrappers produced by getitem and
  /// getitemcopy never own their pointers.
  /// </summary>
  protected bool swigCMemOwn;

  internal DataWriterVector(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(DataWriterVector obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native vector's ownership to the caller and leaves this wrapper with a zero handle;
  /// throws when this wrapper never owned it.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(DataWriterVector obj) {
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

  ~DataWriterVector() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native vector only when owned, then zeroes the handle so repeated disposal does
  /// nothing.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DataWriterVector(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Starts from an empty owned vector and appends items in order. foreach casts each item to
  /// DataWriter, so an item of another type throws InvalidCastException after earlier items were
  /// already added.
  /// </summary>
  public DataWriterVector(global::System.Collections.IEnumerable c) : this() {
    if (c == null)
      throw new global::System.ArgumentNullException("c");
    foreach (DataWriter element in c) {
      this.Add(element);
    }
  }

  /// <summary>
  /// A null c throws before any append, but the empty native vector has already been allocated by
  /// this().
  /// </summary>
  public DataWriterVector(global::System.Collections.Generic.IEnumerable<DataWriter> c) : this() {
    if (c == null)
      throw new global::System.ArgumentNullException("c");
    foreach (DataWriter element in c) {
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

  /// <summary>
  /// The index goes straight to the native getitem or setitem; out-of-range indices are reported
  /// only through the pending-exception check in those helpers.
  /// </summary>
  public DataWriter this[int index]  {
    get {
      return getitem(index);
    }
    set {
      setitem(index, value);
    }
  }

  public int Capacity {
    get {
      return (int)capacity();
    }
    // Negatives are rejected before the uint cast, along with any value below the current size.
    // With 5 elements, setting 3 throws, while setting 8 reserves room for 8.
    set {
      if (value < 0 || (uint)value < size())
        throw new global::System.ArgumentOutOfRangeException("Capacity");
      this.reserve((uint)value);
    }
  }

  public bool IsEmpty {
    get {
      return empty();
    }
  }

  public int Count {
    get {
      // The native size is unsigned and is cast to int to satisfy IList.
      return (int)size();
    }
  }

  public bool IsSynchronized {
    get {
      return false;
    }
  }

  public void CopyTo(DataWriter[] array)
  {
    CopyTo(0, array, 0, this.Count);
  }

  public void CopyTo(DataWriter[] array, int arrayIndex)
  {
    CopyTo(0, array, arrayIndex, this.Count);
  }

  /// <summary>
  /// Validates every argument before copying anything, so a failed call leaves array untouched.
  /// With Count 4, index 2 and count 3, index+count is 5, which exceeds Count, so it throws.
  /// </summary>
  public void CopyTo(int index, DataWriter[] array, int arrayIndex, int count)
  {
    if (array == null)
      throw new global::System.ArgumentNullException("array");
    if (index < 0)
      throw new global::System.ArgumentOutOfRangeException("index", "Value is less than zero");
    if (arrayIndex < 0)
      throw new global::System.ArgumentOutOfRangeException("arrayIndex", "Value is less than zero");
    if (count < 0)
      throw new global::System.ArgumentOutOfRangeException("count", "Value is less than zero");
    if (array.Rank > 1)
      throw new global::System.ArgumentException("Multi dimensional array.", "array");
    if (index+count > this.Count || arrayIndex+count > array.Length)
      throw new global::System.ArgumentException("Number of elements to copy is too large.");
    for (int i=0; i<count; i++)
      array.SetValue(getitemcopy(index+i), arrayIndex+i);
  }

  /// <summary>
  /// Sizes the array from Count and fills it from index 0 through CopyTo, so an empty vector yields
  /// an empty array.
  /// </summary>
  public DataWriter[] ToArray() {
    DataWriter[] array = new DataWriter[this.Count];
    this.CopyTo(array);
    return array;
  }

  global::System.Collections.Generic.IEnumerator<DataWriter> global::System.Collections.Generic.IEnumerable<DataWriter>.GetEnumerator() {
    return new DataWriterVectorEnumerator(this);
  }

  global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() {
    return new DataWriterVectorEnumerator(this);
  }

  /// <summary>
  /// Returning the concrete enumerator type lets foreach over a DataWriterVector bind to it
  /// directly instead of going through the interface.
  /// </summary>
  public DataWriterVectorEnumerator GetEnumerator() {
    return new DataWriterVectorEnumerator(this);
  }

  // Type-safe enumerator
  /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
  /// whenever the collection is modified. This has been done for changes in the size of the
  /// collection but not when one of the elements of the collection is modified as it is a bit
  /// tricky to detect unmanaged code that modifies the collection under our feet.
  public sealed class DataWriterVectorEnumerator : global::System.Collections.IEnumerator
    , global::System.Collections.Generic.IEnumerator<DataWriter>
  {
    private DataWriterVector collectionRef;
    /// <summary>
    /// -1 before the first MoveNext; Current throws while it stays there.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Element fetched by the last successful MoveNext; null after a failed move, Reset or Dispose.
    /// </summary>
    private object currentObject;
    /// <summary>
    /// Count snapshot taken at construction; any later difference means the collection was resized.
    /// </summary>
    private int currentSize;

    public DataWriterVectorEnumerator(DataWriterVector collection) {
      collectionRef = collection;
      currentIndex = -1;
      currentObject = null;
      currentSize = collectionRef.Count;
    }

    // Type-safe iterator Current
    public DataWriter Current {
      get {
        if (currentIndex == -1)
          throw new global::System.InvalidOperationException("Enumeration not started.");
        if (currentIndex > currentSize - 1)
          throw new global::System.InvalidOperationException("Enumeration finished.");
        if (currentObject == null)
          throw new global::System.InvalidOperationException("Collection modified.");
        return (DataWriter)currentObject;
      }
    }

    // IEnumerator.Current
    object global::System.Collections.IEnumerator.Current {
      get {
        return Current;
      }
    }

    // Type-safe iterator MoveNext
    public bool MoveNext() {
      // Count is re-read on each step. With a snapshot of 3, adding an element makes size 4, so
      // moveOkay is false and enumeration stops even though more items exist.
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

    // Type-safe IEnumerator.Reset
    public void Reset() {
      // Rewinds first and only then throws if the size changed, so the enumerator is left at the
      // start either way.
      currentIndex = -1;
      currentObject = null;
      if (collectionRef.Count != currentSize) {
        throw new global::System.InvalidOperationException("Collection modified.");
      }
    }

    // Type-safe Dispose
    public void Dispose() {
      currentIndex = -1;
      currentObject = null;
    }
  }

  /// <summary>
  /// Creates an empty owned native vector; the constructors that take a collection chain here.
  /// </summary>
  public DataWriterVector() : this(fastddsPINVOKE.new_DataWriterVector__SWIG_0(), true) {
  }

  /// <summary>
  /// Copies other into a new owned native vector; a native error is rethrown once construction
  /// finishes.
  /// </summary>
  public DataWriterVector(DataWriterVector other) : this(fastddsPINVOKE.new_DataWriterVector__SWIG_1(DataWriterVector.getCPtr(other)), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void Clear() {
    fastddsPINVOKE.DataWriterVector_Clear(swigCPtr);
  }

  public void Add(DataWriter x) {
    fastddsPINVOKE.DataWriterVector_Add(swigCPtr, DataWriter.getCPtr(x));
  }

  private uint size() {
    return fastddsPINVOKE.DataWriterVector_size(swigCPtr);
  }

  private bool empty() {
    return fastddsPINVOKE.DataWriterVector_empty(swigCPtr);
  }

  private uint capacity() {
    return fastddsPINVOKE.DataWriterVector_capacity(swigCPtr);
  }

  private void reserve(uint n) {
    fastddsPINVOKE.DataWriterVector_reserve(swigCPtr, n);
  }

  /// <summary>
  /// The capacity goes to the native constructor, and errors it raises surface through the
  /// pending-exception check.
  /// </summary>
  public DataWriterVector(int capacity) : this(fastddsPINVOKE.new_DataWriterVector__SWIG_2(capacity), true) {
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Backs CopyTo; as in getitem, a zero pointer becomes null and the wrapper is non-owning.
  /// </summary>
  private DataWriter getitemcopy(int index) {
    IntPtr cPtr = fastddsPINVOKE.DataWriterVector_getitemcopy(swigCPtr, index);
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private DataWriter getitem(int index) {
    IntPtr cPtr = fastddsPINVOKE.DataWriterVector_getitem(swigCPtr, index);
    DataWriter ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriter(cPtr, false);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private void setitem(int index, DataWriter val) {
    fastddsPINVOKE.DataWriterVector_setitem(swigCPtr, index, DataWriter.getCPtr(val));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void AddRange(DataWriterVector values) {
    fastddsPINVOKE.DataWriterVector_AddRange(swigCPtr, DataWriterVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns a new owned vector that the caller must dispose; a zero pointer from the native side
  /// yields null.
  /// </summary>
  public DataWriterVector GetRange(int index, int count) {
    IntPtr cPtr = fastddsPINVOKE.DataWriterVector_GetRange(swigCPtr, index, count);
    DataWriterVector ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriterVector(cPtr, true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Insert(int index, DataWriter x) {
    fastddsPINVOKE.DataWriterVector_Insert(swigCPtr, index, DataWriter.getCPtr(x));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void InsertRange(int index, DataWriterVector values) {
    fastddsPINVOKE.DataWriterVector_InsertRange(swigCPtr, index, DataWriterVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveAt(int index) {
    fastddsPINVOKE.DataWriterVector_RemoveAt(swigCPtr, index);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void RemoveRange(int index, int count) {
    fastddsPINVOKE.DataWriterVector_RemoveRange(swigCPtr, index, count);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Builds a new owned vector holding count entries of value's handle; the caller disposes it.
  /// </summary>
  public static DataWriterVector Repeat(DataWriter value, int count) {
    IntPtr cPtr = fastddsPINVOKE.DataWriterVector_Repeat(DataWriter.getCPtr(value), count);
    DataWriterVector ret = (cPtr == global::System.IntPtr.Zero) ? null : new DataWriterVector(cPtr, true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public void Reverse() {
    fastddsPINVOKE.DataWriterVector_Reverse__SWIG_0(swigCPtr);
  }

  public void Reverse(int index, int count) {
    fastddsPINVOKE.DataWriterVector_Reverse__SWIG_1(swigCPtr, index, count);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void SetRange(int index, DataWriterVector values) {
    fastddsPINVOKE.DataWriterVector_SetRange(swigCPtr, index, DataWriterVector.getCPtr(values));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Contains, IndexOf, LastIndexOf and Remove return the native result directly, without the
  /// pending-exception check the other mutators use.
  /// </summary>
  public bool Contains(DataWriter value) {
    bool ret = fastddsPINVOKE.DataWriterVector_Contains(swigCPtr, DataWriter.getCPtr(value));
    return ret;
  }

  public int IndexOf(DataWriter value) {
    int ret = fastddsPINVOKE.DataWriterVector_IndexOf(swigCPtr, DataWriter.getCPtr(value));
    return ret;
  }

  public int LastIndexOf(DataWriter value) {
    int ret = fastddsPINVOKE.DataWriterVector_LastIndexOf(swigCPtr, DataWriter.getCPtr(value));
    return ret;
  }

  public bool Remove(DataWriter value) {
    bool ret = fastddsPINVOKE.DataWriterVector_Remove(swigCPtr, DataWriter.getCPtr(value));
    return ret;
  }

}

}
