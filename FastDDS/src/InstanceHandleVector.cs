/*
 * Wraps a native vector of InstanceHandle_t elements behind a List-style API, reaching it through
 * the address held in swigCPtr. Nearly every member passes that address to a fastddsPINVOKE
 * function. Most of them then check SWIGPendingException.Pending and rethrow the error recorded
 * during the native call. The swigCMemOwn flag decides whether Dispose or the finalizer deletes
 * the native vector or only drops the address. The indexer and the enumerator hand out wrappers
 * that do not own their element, while CopyTo and ToArray hand out owning ones. The nested
 * enumerator walks by index and stops once Count differs from the value it recorded when it was
 * created.
 */
namespace FastDDS
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// InstanceHandleVector class created specifically for FastDDS library
    /// </summary>
    public class InstanceHandleVector : IDisposable, IEnumerable, IEnumerable<InstanceHandle_t>
    {
        /// <summary>
        /// Native address of the vector, paired with this wrapper. HandleRef keeps the wrapper
        /// reachable for the length of each native call, so the finalizer cannot delete the vector
        /// while a call is using it. It is reset to a zero handle after disposal.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True while this wrapper must delete the native vector. Dispose clears it before deleting
        /// and swigRelease clears it too, so the delete runs at most once.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing native vector and lets the caller decide ownership; GetRange and
        /// Repeat pass true for the vector they receive.
        /// </summary>
        internal InstanceHandleVector(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper maps to a zero handle, so native calls get a null pointer instead of a
        /// NullReferenceException being thrown here.
        /// </summary>
        internal static HandleRef getCPtr(InstanceHandleVector obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Hands the native vector to the caller. The flag is cleared before Dispose, so Dispose
        /// only zeroes swigCPtr without deleting, while the saved HandleRef still carries the old
        /// address. A non-owning wrapper throws, so ownership cannot be handed out twice; null
        /// yields a zero handle.
        /// </summary>
        internal static HandleRef swigRelease(InstanceHandleVector obj)
        {
            if (obj != null)
            {
                if (!obj.swigCMemOwn)
                    throw new ApplicationException("Cannot release ownership as memory is not owned");
                HandleRef ptr = obj.swigCPtr;
                obj.swigCMemOwn = false;
                obj.Dispose();
                return ptr;
            }
            else
            {
                return new HandleRef(null, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Deletes the native vector only if this wrapper still owns it and was not disposed
        /// already.
        /// </summary>
        ~InstanceHandleVector()
        {
            Dispose(false);
        }

        /// <summary>
        /// After an explicit release nothing is left for the finalizer, so it is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock serializes concurrent Dispose calls so the flag check and the delete happen
        /// once. Owned and unowned wrappers both end with a zero handle, so a second call does
        /// nothing and later calls on this object pass a null pointer to native code.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        fastddsPINVOKE.delete_InstanceHandleVector(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// this() creates the empty native vector first. foreach then casts each element to
        /// InstanceHandle_t, so an element of another type throws InvalidCastException after the
        /// earlier elements were already added.
        /// </summary>
        public InstanceHandleVector(IEnumerable c) : this()
        {
            if (c == null)
                throw new ArgumentNullException("c");
            foreach (InstanceHandle_t element in c)
            {
                this.Add(element);
            }
        }

        /// <summary>
        /// Adds the elements one at a time through Add, in enumeration order.
        /// </summary>
        public InstanceHandleVector(IEnumerable<InstanceHandle_t> c) : this()
        {
            if (c == null)
                throw new ArgumentNullException("c");
            foreach (InstanceHandle_t element in c)
            {
                this.Add(element);
            }
        }

        /// <summary>
        /// The vector can grow and shrink, and its elements can be replaced.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The getter returns a wrapper built with ownership false, so disposing it never deletes
        /// the element, unlike the owning copies from getitemcopy. The setter writes through
        /// setitem, and a bad index surfaces as a rethrown pending exception.
        /// </summary>
        public InstanceHandle_t this[int index]
        {
            get
            {
                return getitem(index);
            }

            set
            {
                setitem(index, value);
            }
        }

        public int Capacity
        {
            get
            {
                // The native uint capacity is cast to int.
                return (int)capacity();
            }
            // Negative values are rejected before the uint cast, which would turn -1 into
            // 4294967295. Values below the current size also throw: with Count 5, setting 3 throws
            // and setting 10 reserves room for 10.
            set
            {
                if (value < 0 || (uint)value < size())
                    throw new ArgumentOutOfRangeException("Capacity");
                reserve((uint)value);
            }
        }

        public bool IsEmpty
        {
            get { return empty(); }
        }

        /// <summary>
        /// Reads the native size on every access with no caching, so the enumerator and CopyTo see
        /// changes at once.
        /// </summary>
        public int Count
        {
            get
            {
                return (int)size();
            }
        }

        /// <summary>
        /// No lock guards element access; only Dispose takes a lock.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Copies every element to the start of array, which needs at least Count slots.
        /// </summary>
        public void CopyTo(InstanceHandle_t[] array)
        {
            CopyTo(0, array, 0, this.Count);
        }

        /// <summary>
        /// Copies every element starting at arrayIndex; with Count 3 and arrayIndex 2 the array
        /// needs a Length of at least 5.
        /// </summary>
        public void CopyTo(InstanceHandle_t[] array, int arrayIndex)
        {
            CopyTo(0, array, arrayIndex, this.Count);
        }

        /// <summary>
        /// All checks run before any element is copied, so a rejected call leaves array unchanged.
        /// With Count 4, index 1 and count 3 pass because 1 + 3 equals 4, while count 4 fails. Each
        /// slot gets a wrapper from getitemcopy that owns its native memory and is freed by its own
        /// Dispose or finalizer.
        /// </summary>
        public void CopyTo(int index, InstanceHandle_t[] array, int arrayIndex, int count)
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
            if (index + count > this.Count || arrayIndex + count > array.Length)
                throw new ArgumentException("Number of elements to copy is too large.");
            for (int offset = 0; offset < count; offset++)
            {
                array.SetValue(getitemcopy(index + offset), arrayIndex + offset);
            }
        }

        /// <summary>
        /// The result is sized from Count, so an empty vector yields an empty array of owning
        /// copies.
        /// </summary>
        public InstanceHandle_t[] ToArray()
        {
            InstanceHandle_t[] result = new InstanceHandle_t[this.Count];
            this.CopyTo(result);
            return result;
        }

        #region IEnumerable<InstanceHandle_t> Members

        /// <summary>
        /// Each GetEnumerator overload returns a fresh enumerator with its own position and size
        /// snapshot, so two loops over one vector do not interfere.
        /// </summary>
        IEnumerator<InstanceHandle_t> IEnumerable<InstanceHandle_t>.GetEnumerator()
        {
            return new InstanceHandleVectorEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new InstanceHandleVectorEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Public typed overload; foreach picks it ahead of the explicit interface versions.
        /// </summary>
        public InstanceHandleVectorEnumerator GetEnumerator()
        {
            return new InstanceHandleVectorEnumerator(this);
        }

        /// <summary>
        /// Walks the vector by index through the indexer. It holds no copy of the elements, only
        /// the vector reference, a position and the Count seen at creation.
        /// </summary>
        public sealed class InstanceHandleVectorEnumerator : System.Collections.IEnumerator,
        System.Collections.Generic.IEnumerator<InstanceHandle_t>
        {
            private InstanceHandleVector collectionRef;
            /// <summary>
            /// -1 before the first MoveNext and after Reset or Dispose.
            /// </summary>
            private int currentIndex;
            /// <summary>
            /// Element fetched by the last successful MoveNext; null after a failed MoveNext, which
            /// Current reports as a modification.
            /// </summary>
            private object currentObject;
            /// <summary>
            /// Count at creation; MoveNext and Reset compare against it to notice a size change.
            /// </summary>
            private int currentSize;

            public InstanceHandleVectorEnumerator(InstanceHandleVector collection)
            {
                collectionRef = collection;
                currentIndex = -1;
                currentObject = null;
                currentSize = collectionRef.Count;
            }

            // Type-safe iterator Current
            public InstanceHandle_t Current
            {
                // Checks run in order: not started, then past the recorded size, then no element
                // fetched.
                get
                {
                    if (currentIndex == -1)
                        throw new InvalidOperationException("Enumeration not started.");
                    if (currentIndex > currentSize - 1)
                        throw new InvalidOperationException("Enumeration finished.");
                    if (currentObject == null)
                        throw new InvalidOperationException("Collection modified.");
                    return (InstanceHandle_t)currentObject;
                }
            }

            // Type-unsafe IEnumerator.Current
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Count is re-read on every step and must still match the snapshot. If the enumerator
            /// was created with Count 3 and one element is then removed, size is 2 and MoveNext
            /// returns false at once, clearing currentObject. Only size changes are noticed;
            /// replacing an element through the indexer or SetRange goes undetected.
            /// </summary>
            public bool MoveNext()
            {
                int size = collectionRef.Count;
                bool moveOkay = (currentIndex + 1 < size) && (size == currentSize);
                if (moveOkay)
                {
                    currentIndex++;
                    // The indexer yields a non-owning wrapper, so Current shares the native
                    // element rather than holding a copy.
                    currentObject = collectionRef[currentIndex];
                }
                else
                {
                    currentObject = null;
                }
                return moveOkay;
            }

            /// <summary>
            /// The position is rewound before the size check, so it is reset even when the
            /// exception follows. currentSize is never refreshed, so once the size has changed
            /// every later Reset throws.
            /// </summary>
            public void Reset()
            {
                currentIndex = -1;
                currentObject = null;
                if (collectionRef.Count != currentSize)
                {
                    throw new InvalidOperationException("Collection modified.");
                }
            }

            /// <summary>
            /// Only clears the position; the vector itself is not disposed.
            /// </summary>
            public void Dispose()
            {
                currentIndex = -1;
                currentObject = null;
            }
        }

        /// <summary>
        /// Creates a new empty native vector owned by this wrapper.
        /// </summary>
        public InstanceHandleVector() : this(fastddsPINVOKE.new_InstanceHandleVector__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Makes a native copy of other that this wrapper owns and frees independently. A null
        /// other passes a zero pointer, and any native error is rethrown here.
        /// </summary>
        public InstanceHandleVector(InstanceHandleVector other) : this(fastddsPINVOKE.new_InstanceHandleVector__SWIG_1(InstanceHandleVector.getCPtr(other)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void Clear()
        {
            fastddsPINVOKE.InstanceHandleVector_Clear(swigCPtr);
        }

        /// <summary>
        /// Passes the element's native address, so a null x becomes a zero pointer; any native
        /// error is rethrown after the call.
        /// </summary>
        public void Add(InstanceHandle_t x)
        {
            fastddsPINVOKE.InstanceHandleVector_Add(swigCPtr, InstanceHandle_t.getCPtr(x));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Raw native size as uint, used by Count and by the Capacity setter.
        /// </summary>
        private uint size()
        {
            uint ret = fastddsPINVOKE.InstanceHandleVector_size(swigCPtr);
            return ret;
        }

        private bool empty()
        {
            bool ret = fastddsPINVOKE.InstanceHandleVector_empty(swigCPtr);
            return ret;
        }

        private uint capacity()
        {
            uint ret = fastddsPINVOKE.InstanceHandleVector_capacity(swigCPtr);
            return ret;
        }

        private void reserve(uint n)
        {
            fastddsPINVOKE.InstanceHandleVector_reserve(swigCPtr, n);
        }

        /// <summary>
        /// capacity goes to native code unchecked here, and any error it reports is rethrown.
        /// </summary>
        public InstanceHandleVector(int capacity) : this(fastddsPINVOKE.new_InstanceHandleVector__SWIG_2(capacity), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Builds an owning wrapper (flag true), so its Dispose or finalizer deletes this element
        /// copy, unlike getitem.
        /// </summary>
        private InstanceHandle_t getitemcopy(int index)
        {
            InstanceHandle_t ret = new InstanceHandle_t(fastddsPINVOKE.InstanceHandleVector_getitemcopy(swigCPtr, index), true);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Builds a non-owning wrapper (flag false), so disposing it only clears its own address.
        /// </summary>
        private InstanceHandle_t getitem(int index)
        {
            InstanceHandle_t ret = new InstanceHandle_t(fastddsPINVOKE.InstanceHandleVector_getitem(swigCPtr, index), false);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        private void setitem(int index, InstanceHandle_t val)
        {
            fastddsPINVOKE.InstanceHandleVector_setitem(swigCPtr, index, InstanceHandle_t.getCPtr(val));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// A null values passes a zero pointer, and native errors are rethrown.
        /// </summary>
        public void AddRange(InstanceHandleVector values)
        {
            fastddsPINVOKE.InstanceHandleVector_AddRange(swigCPtr, InstanceHandleVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns a new owned vector, or null when native code returns a zero address. index and
        /// count are checked on the native side, and errors are rethrown.
        /// </summary>
        public InstanceHandleVector GetRange(int index, int count)
        {
            IntPtr cPtr = fastddsPINVOKE.InstanceHandleVector_GetRange(swigCPtr, index, count);
            InstanceHandleVector ret = (cPtr == IntPtr.Zero) ? null : new InstanceHandleVector(cPtr, true);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// index is checked in native code, and an invalid one arrives as a rethrown exception.
        /// </summary>
        public void Insert(int index, InstanceHandle_t x)
        {
            fastddsPINVOKE.InstanceHandleVector_Insert(swigCPtr, index, InstanceHandle_t.getCPtr(x));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void InsertRange(int index, InstanceHandleVector values)
        {
            fastddsPINVOKE.InstanceHandleVector_InsertRange(swigCPtr, index, InstanceHandleVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The removal methods below follow the same rethrow pattern.
        /// </summary>
        public void RemoveAt(int index)
        {
            fastddsPINVOKE.InstanceHandleVector_RemoveAt(swigCPtr, index);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void RemoveRange(int index, int count)
        {
            fastddsPINVOKE.InstanceHandleVector_RemoveRange(swigCPtr, index, count);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Static factory that returns a new owned vector built from value and count, or null when
        /// native code returns a zero address.
        /// </summary>
        public static InstanceHandleVector Repeat(InstanceHandle_t value, int count)
        {
            IntPtr cPtr = fastddsPINVOKE.InstanceHandleVector_Repeat(InstanceHandle_t.getCPtr(value), count);
            InstanceHandleVector ret = (cPtr == IntPtr.Zero) ? null : new InstanceHandleVector(cPtr, true);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void Reverse()
        {
            fastddsPINVOKE.InstanceHandleVector_Reverse__SWIG_0(swigCPtr);
        }

        /// <summary>
        /// Unlike the parameterless Reverse, this overload checks for a pending exception, so
        /// native errors about index or count are rethrown.
        /// </summary>
        public void Reverse(int index, int count)
        {
            fastddsPINVOKE.InstanceHandleVector_Reverse__SWIG_1(swigCPtr, index, count);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Writes the elements of values starting at index; native errors are rethrown.
        /// </summary>
        public void SetRange(int index, InstanceHandleVector values)
        {
            fastddsPINVOKE.InstanceHandleVector_SetRange(swigCPtr, index, InstanceHandleVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }
    }
}
