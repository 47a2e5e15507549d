/*
 * Presents a native vector of ScanLaserPolarPoint_t as a managed list. The public members forward
 * to native functions, while size, capacity and element access go through private helpers.
 * Elements come back in two forms: the indexer and the enumerator yield non-owning wrappers over
 * the vector's elements, while CopyTo and ToArray fill arrays with owned copies from getitemcopy.
 * Calls that can fail natively check for a pending exception afterwards and rethrow it. The nested
 * enumerator records the count when it is created and stops once the count changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IDL {
  namespace ALVETRO {
    namespace NaviScanOutput {
      public class ScanLaserPolarPoint_t_vector : IDisposable, IEnumerable, IEnumerable<ScanLaserPolarPoint_t> {
        private HandleRef swigCPtr;
        /// <summary>
        /// True when Dispose must delete the native vector; vectors made by the constructors,
        /// GetRange and Repeat own theirs.
        /// </summary>
        protected bool swigCMemOwn;

        internal ScanLaserPolarPoint_t_vector(IntPtr cPtr, bool cMemoryOwn) {
          swigCMemOwn = cMemoryOwn;
          swigCPtr = new HandleRef(this, cPtr);
        }

        internal static HandleRef getCPtr(ScanLaserPolarPoint_t_vector obj) {
          return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Copies the handle, clears ownership and disposes, so the native vector survives for the
        /// caller. A non-owning wrapper throws.
        /// </summary>
        internal static HandleRef swigRelease(ScanLaserPolarPoint_t_vector obj) {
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

        ~ScanLaserPolarPoint_t_vector() {
          Dispose(false);
        }

        public void Dispose() {
          Dispose(true);
          GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes an owned non-zero handle once, then zeroes it so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
          lock(this) {
            if (swigCPtr.Handle != IntPtr.Zero) {
              if (swigCMemOwn) {
                swigCMemOwn = false;
                csharp_fastdds_idlPINVOKE.delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector(swigCPtr);
              }
              swigCPtr = new HandleRef(null, IntPtr.Zero);
            }
          }
        }

        /// <summary>
        /// this() creates the empty owned native vector before any Add. The foreach casts each
        /// item, so an item of another type throws InvalidCastException after earlier items were
        /// already added.
        /// </summary>
        public ScanLaserPolarPoint_t_vector(IEnumerable c) : this() {
          if (c == null)
            throw new ArgumentNullException("c");
          foreach (ScanLaserPolarPoint_t element in c) {
            this.Add(element);
          }
        }

        /// <summary>
        /// Same as the non-generic constructor, but elements are already typed, so no cast can
        /// fail.
        /// </summary>
        public ScanLaserPolarPoint_t_vector(IEnumerable<ScanLaserPolarPoint_t> c) : this() {
          if (c == null)
            throw new ArgumentNullException("c");
          foreach (ScanLaserPolarPoint_t element in c) {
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
  /// get returns a non-owning view from getitem, so setting a property on it changes the stored
  /// element. set passes the value's handle to setitem. An error for a bad index comes back through
  /// the pending-exception check in those helpers.
  /// </summary>
  public ScanLaserPolarPoint_t this[int index]  {
    get {
      return getitem(index);
    }
    set {
      setitem(index, value);
    }
  }

        /// <summary>
        /// For example, with 5 elements, setting 3 throws and setting 8 calls reserve(8). The
        /// negative check comes first, so the uint cast never turns -1 into a huge value.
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
            // The native size is unsigned and is cast to int here.
            return (int)size();
          }
        }

        public bool IsSynchronized {
          // Element access takes no lock; only Dispose locks.
          get {
            return false;
          }
        }

        public void CopyTo(ScanLaserPolarPoint_t[] array)
        {
          // Copies the whole vector from element 0.
          CopyTo(0, array, 0, this.Count);
        }

        public void CopyTo(ScanLaserPolarPoint_t[] array, int arrayIndex)
        {
          CopyTo(0, array, arrayIndex, this.Count);
        }

        /// <summary>
        /// All checks run before anything is copied. For example, Count 4, index 2, count 3 gives 5
        /// &gt; 4 and throws. Each element is an owned copy from getitemcopy, so later changes to
        /// the vector do not reach the array.
        /// </summary>
        public void CopyTo(int index, ScanLaserPolarPoint_t[] array, int arrayIndex, int count)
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
        /// An empty vector gives an empty array.
        /// </summary>
        public ScanLaserPolarPoint_t[] ToArray() {
          ScanLaserPolarPoint_t[] array = new ScanLaserPolarPoint_t[this.Count];
          this.CopyTo(array);
          return array;
        }

        /// <summary>
        /// Both interface versions return the same enumerator class as the public method, which is
        /// the one foreach picks on a typed variable.
        /// </summary>
        IEnumerator<ScanLaserPolarPoint_t> IEnumerable<ScanLaserPolarPoint_t>.GetEnumerator() {
          return new ScanLaserPolarPoint_t_vectorEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() {
          return new ScanLaserPolarPoint_t_vectorEnumerator(this);
        }

        public ScanLaserPolarPoint_t_vectorEnumerator GetEnumerator() {
          return new ScanLaserPolarPoint_t_vectorEnumerator(this);
        }

        // Type-safe enumerator
        /// Note that the IEnumerator documentation requires an InvalidOperationException to be thrown
        /// whenever the collection is modified. This has been done for changes in the size of the
        /// collection but not when one of the elements of the collection is modified as it is a bit
        /// tricky to detect unmanaged code that modifies the collection under our feet.
        public sealed class ScanLaserPolarPoint_t_vectorEnumerator : IEnumerator, IEnumerator<ScanLaserPolarPoint_t>, IDisposable
        {
          /// <summary>
          /// The vector being walked; every step reads it through the indexer.
          /// </summary>
          private ScanLaserPolarPoint_t_vector collectionRef;
          /// <summary>
          /// -1 before the first MoveNext or after Reset or Dispose.
          /// </summary>
          private int currentIndex;
          /// <summary>
          /// Null whenever there is no valid current element, including after MoveNext has returned
          /// false.
          /// </summary>
          private object currentObject;
          /// <summary>
          /// Count when the enumerator was created. MoveNext compares against it to detect added or
          /// removed elements.
          /// </summary>
          private int currentSize;

          public ScanLaserPolarPoint_t_vectorEnumerator(ScanLaserPolarPoint_t_vector collection) {
            collectionRef = collection;
            currentIndex = -1;
            currentObject = null;
            currentSize = collectionRef.Count;
          }

          // Type-safe iterator Current
          public ScanLaserPolarPoint_t Current {
            get {
              // Traced with 2 elements: before MoveNext the index is -1 and the first check
              // throws. After the third MoveNext returns false the index stays 1 and currentObject
              // is null, so the third check throws.
              if (currentIndex == -1)
                throw new InvalidOperationException("Enumeration not started.");
              if (currentIndex > currentSize - 1)
                throw new InvalidOperationException("Enumeration finished.");
              if (currentObject == null)
                throw new InvalidOperationException("Collection modified.");
              return (ScanLaserPolarPoint_t)currentObject;
            }
          }

          // Type-unsafe IEnumerator.Current
          object IEnumerator.Current {
            get {
              return Current;
            }
          }

          public bool MoveNext() {
            // Fails at the end or when the count differs from currentSize. For example, with 3
            // elements at start and one removed, size 2 makes the move fail even when index+1 < 2.
            int size = collectionRef.Count;
            bool moveOkay = (currentIndex+1 < size) && (size == currentSize);
            if (moveOkay) {
              currentIndex++;
              // Each yielded element is a non-owning view from the indexer.
              currentObject = collectionRef[currentIndex];
            } else {
              currentObject = null;
            }
            return moveOkay;
          }

          /// <summary>
          /// Position is cleared before the check, and currentSize is never refreshed, so after a
          /// size change every later MoveNext returns false.
          /// </summary>
          public void Reset() {
            currentIndex = -1;
            currentObject = null;
            if (collectionRef.Count != currentSize) {
              throw new InvalidOperationException("Collection modified.");
            }
          }

          /// <summary>
          /// Frees nothing native; it only clears the position.
          /// </summary>
          public void Dispose() {
              currentIndex = -1;
              currentObject = null;
          }
        }

        /// <summary>
        /// Allocates an empty native vector owned by this wrapper.
        /// </summary>
        public ScanLaserPolarPoint_t_vector() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_0(), true) {
        }

        /// <summary>
        /// Builds a new owned native vector from other; a null other is passed as a zero handle.
        /// </summary>
        public ScanLaserPolarPoint_t_vector(ScanLaserPolarPoint_t_vector other) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_1(ScanLaserPolarPoint_t_vector.getCPtr(other)), true) {
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void Clear() {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Clear(swigCPtr);
        }

        /// <summary>
        /// Passes the element's handle to the native vector; a null x is sent as a zero handle.
        /// </summary>
        public void Add(ScanLaserPolarPoint_t x) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Add(swigCPtr, ScanLaserPolarPoint_t.getCPtr(x));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        private uint size() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_size(swigCPtr);
        }

        private bool empty() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_empty(swigCPtr);
        }

        private uint capacity() {
          return csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_capacity(swigCPtr);
        }

        private void reserve(uint n) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_reserve(swigCPtr, n);
        }

        public ScanLaserPolarPoint_t_vector(int capacity) : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_2(capacity), true) {
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Owned wrapper, deleted when it is disposed or collected; used by CopyTo.
        /// </summary>
        private ScanLaserPolarPoint_t getitemcopy(int index) {
          ScanLaserPolarPoint_t ret = new ScanLaserPolarPoint_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitemcopy(swigCPtr, index), true);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        /// <summary>
        /// Non-owning view, used by the indexer and the enumerator.
        /// </summary>
        private ScanLaserPolarPoint_t getitem(int index) {
          ScanLaserPolarPoint_t ret = new ScanLaserPolarPoint_t(csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitem(swigCPtr, index), false);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        private void setitem(int index, ScanLaserPolarPoint_t val) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_setitem(swigCPtr, index, ScanLaserPolarPoint_t.getCPtr(val));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void AddRange(ScanLaserPolarPoint_t_vector values) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_AddRange(swigCPtr, ScanLaserPolarPoint_t_vector.getCPtr(values));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// A zero pointer from native code gives null. Otherwise the new vector is owned by the
        /// returned wrapper.
        /// </summary>
        public ScanLaserPolarPoint_t_vector GetRange(int index, int count) {
          IntPtr cPtr = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_GetRange(swigCPtr, index, count);
          ScanLaserPolarPoint_t_vector ret = (cPtr == IntPtr.Zero) ? null : new ScanLaserPolarPoint_t_vector(cPtr, true);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public void Insert(int index, ScanLaserPolarPoint_t x) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Insert(swigCPtr, index, ScanLaserPolarPoint_t.getCPtr(x));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void InsertRange(int index, ScanLaserPolarPoint_t_vector values) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_InsertRange(swigCPtr, index, ScanLaserPolarPoint_t_vector.getCPtr(values));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void RemoveAt(int index) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveAt(swigCPtr, index);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void RemoveRange(int index, int count) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveRange(swigCPtr, index, count);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Static: builds a new owned vector of count entries of value, or returns null when native
        /// code returns a zero pointer.
        /// </summary>
        public static ScanLaserPolarPoint_t_vector Repeat(ScanLaserPolarPoint_t value, int count) {
          IntPtr cPtr = csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Repeat(ScanLaserPolarPoint_t.getCPtr(value), count);
          ScanLaserPolarPoint_t_vector ret = (cPtr == IntPtr.Zero) ? null : new ScanLaserPolarPoint_t_vector(cPtr, true);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
          return ret;
        }

        public void Reverse() {
          // Whole-vector reverse, with no pending-exception check.
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_0(swigCPtr);
        }

        public void Reverse(int index, int count) {
          // Ranged reverse; bad index or count errors come back through the pending-exception
          // check.
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_1(swigCPtr, index, count);
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }

        public void SetRange(int index, ScanLaserPolarPoint_t_vector values) {
          csharp_fastdds_idlPINVOKE.ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_SetRange(swigCPtr, index, ScanLaserPolarPoint_t_vector.getCPtr(values));
          if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
        }
      }
    }
  }
}
