/*
 * Wraps a native vector of InstanceStateKind values through the address in swigCPtr. It offers the
 * same List-style API, ownership flag and dispose scheme as the handle vector. Elements cross to
 * native code as ushort and come back through an enum cast, so reads yield plain values and no
 * element has its own wrapper or ownership. Most calls then check SWIGPendingException.Pending and
 * rethrow errors recorded natively; Add, Clear, the size queries and the parameterless Reverse do
 * not. The nested enumerator walks by index and stops once Count differs from the value recorded
 * when it was created.
 */
namespace FastDDS
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// InstanceStateKindVector class created specifically for FastDDS library
    /// </summary>
    public class InstanceStateKindVector : IDisposable, IEnumerable, IEnumerable<InstanceStateKind>
    {
        /// <summary>
        /// Native address of the vector. HandleRef keeps this wrapper reachable during each native
        /// call so the finalizer cannot delete the vector mid-call.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// True while this wrapper must delete the native vector; cleared before the delete and by
        /// swigRelease.
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing native vector with caller-chosen ownership; GetRange and Repeat pass
        /// true.
        /// </summary>
        internal InstanceStateKindVector(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper maps to a zero handle, which native code receives as a null pointer.
        /// </summary>
        internal static HandleRef getCPtr(InstanceStateKindVector obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Transfers ownership: clearing the flag first makes Dispose only zero swigCPtr, while the
        /// returned HandleRef keeps the address. A non-owning wrapper throws.
        /// </summary>
        internal static HandleRef swigRelease(InstanceStateKindVector obj)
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
        /// Deletes the native vector only if still owned and not yet disposed.
        /// </summary>
        ~InstanceStateKindVector()
        {
            Dispose(false);
        }

        /// <summary>
        /// Nothing remains for the finalizer after this, so it is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock serializes concurrent Dispose calls so the delete runs once. Afterwards the
        /// handle is zero, so repeated calls do nothing.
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
                        fastddsPINVOKE.delete_InstanceStateKindVector(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// The empty vector exists before c is checked. Each element is cast by foreach, so an
        /// element of another type throws after the earlier ones were added.
        /// </summary>
        public InstanceStateKindVector(IEnumerable c) : this()
        {
            if (c == null)
                throw new ArgumentNullException("c");
            foreach (InstanceStateKind element in c)
            {
                this.Add(element);
            }
        }

        /// <summary>
        /// Adds elements in enumeration order through Add.
        /// </summary>
        public InstanceStateKindVector(IEnumerable<InstanceStateKind> c) : this()
        {
            if (c == null)
                throw new ArgumentNullException("c");
            foreach (InstanceStateKind element in c)
            {
                this.Add(element);
            }
        }

        /// <summary>
        /// The vector can grow and shrink, and values can be replaced.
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
        /// Both directions move values, not references: the getter decodes the native ushort into
        /// an enum, and later changes to the vector do not affect a value already read.
        /// </summary>
        public InstanceStateKind this[int index]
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
            // Negative values are rejected before the uint cast turns -1 into 4294967295. Values
            // below the size throw: with Count 5, setting 3 throws and setting 10 reserves room
            // for 10.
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
        /// Read from native code on every access; nothing is cached.
        /// </summary>
        public int Count
        {
            get
            {
                return (int)size();
            }
        }

        /// <summary>
        /// No lock guards element access; only Dispose locks.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Copies every value to the start of array, which needs at least Count slots.
        /// </summary>
        public void CopyTo(InstanceStateKind[] array)
        {
            CopyTo(0, array, 0, this.Count);
        }

        /// <summary>
        /// Copies every value from arrayIndex on; Count 3 with arrayIndex 2 needs a Length of at
        /// least 5.
        /// </summary>
        public void CopyTo(InstanceStateKind[] array, int arrayIndex)
        {
            CopyTo(0, array, arrayIndex, this.Count);
        }

        /// <summary>
        /// Validation finishes before anything is copied. With Count 4, index 1 and count 3 pass
        /// because 1 + 3 equals 4, and arrayIndex 2 then needs an array Length of at least 5.
        /// </summary>
        public void CopyTo(int index, InstanceStateKind[] array, int arrayIndex, int count)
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
        /// An empty vector yields an empty array.
        /// </summary>
        public InstanceStateKind[] ToArray()
        {
            InstanceStateKind[] result = new InstanceStateKind[this.Count];
            this.CopyTo(result);
            return result;
        }

        #region IEnumerable<InstanceStateKind> Members

        /// <summary>
        /// Each overload returns a fresh enumerator with its own position and size snapshot.
        /// </summary>
        IEnumerator<InstanceStateKind> IEnumerable<InstanceStateKind>.GetEnumerator()
        {
            return new InstanceStateKindVectorEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new InstanceStateKindVectorEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Typed overload that foreach picks ahead of the interface versions.
        /// </summary>
        public InstanceStateKindVectorEnumerator GetEnumerator()
        {
            return new InstanceStateKindVectorEnumerator(this);
        }

        /// <summary>
        /// Reads values through the indexer by position and keeps only the vector reference, the
        /// position and the Count at creation.
        /// </summary>
        public sealed class InstanceStateKindVectorEnumerator : System.Collections.IEnumerator,
        System.Collections.Generic.IEnumerator<InstanceStateKind>
        {
            private InstanceStateKindVector collectionRef;
            /// <summary>
            /// -1 before the first MoveNext and after Reset or Dispose.
            /// </summary>
            private int currentIndex;
            /// <summary>
            /// Holds the boxed enum from the last successful MoveNext. A boxed value is never null,
            /// so null here only means MoveNext failed.
            /// </summary>
            private object currentObject;
            /// <summary>
            /// Count at creation, compared by MoveNext and Reset to notice a size change.
            /// </summary>
            private int currentSize;

            public InstanceStateKindVectorEnumerator(InstanceStateKindVector collection)
            {
                collectionRef = collection;
                currentIndex = -1;
                currentObject = null;
                currentSize = collectionRef.Count;
            }

            // Type-safe iterator Current
            public InstanceStateKind Current
            {
                // Checks run in order: not started, then past the recorded size, then no value
                // fetched.
                get
                {
                    if (currentIndex == -1)
                        throw new InvalidOperationException("Enumeration not started.");
                    if (currentIndex > currentSize - 1)
                        throw new InvalidOperationException("Enumeration finished.");
                    if (currentObject == null)
                        throw new InvalidOperationException("Collection modified.");
                    return (InstanceStateKind)currentObject;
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
            /// Count is re-read each step. If the enumerator was created with Count 3 and a value
            /// was then inserted, size 4 differs from the snapshot and MoveNext returns false.
            /// Overwriting a value with the setter keeps the size and goes unnoticed.
            /// </summary>
            public bool MoveNext()
            {
                int size = collectionRef.Count;
                bool moveOkay = (currentIndex + 1 < size) && (size == currentSize);
                if (moveOkay)
                {
                    currentIndex++;
                    currentObject = collectionRef[currentIndex];
                }
                else
                {
                    currentObject = null;
                }
                return moveOkay;
            }

            /// <summary>
            /// The position is rewound before the check, and currentSize is never refreshed, so
            /// after a size change every Reset throws.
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
            /// Clears the position only; the vector is left alone.
            /// </summary>
            public void Dispose()
            {
                currentIndex = -1;
                currentObject = null;
            }
        }

        /// <summary>
        /// Creates an empty native vector owned by this wrapper.
        /// </summary>
        public InstanceStateKindVector() : this(fastddsPINVOKE.new_InstanceStateKindVector__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Makes an owned native copy; a null other passes a zero pointer, and errors are rethrown.
        /// </summary>
        public InstanceStateKindVector(InstanceStateKindVector other) : this(fastddsPINVOKE.new_InstanceStateKindVector__SWIG_1(InstanceStateKindVector.getCPtr(other)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void Clear()
        {
            fastddsPINVOKE.InstanceStateKindVector_Clear(swigCPtr);
        }

        /// <summary>
        /// The enum is passed as ushort, and no pending-exception check follows.
        /// </summary>
        public void Add(InstanceStateKind x)
        {
            fastddsPINVOKE.InstanceStateKindVector_Add(swigCPtr, (ushort)x);
        }

        /// <summary>
        /// Raw native size as uint, used by Count and the Capacity setter.
        /// </summary>
        private uint size()
        {
            uint ret = fastddsPINVOKE.InstanceStateKindVector_size(swigCPtr);
            return ret;
        }

        private bool empty()
        {
            bool ret = fastddsPINVOKE.InstanceStateKindVector_empty(swigCPtr);
            return ret;
        }

        private uint capacity()
        {
            uint ret = fastddsPINVOKE.InstanceStateKindVector_capacity(swigCPtr);
            return ret;
        }

        private void reserve(uint n)
        {
            fastddsPINVOKE.InstanceStateKindVector_reserve(swigCPtr, n);
        }

        /// <summary>
        /// capacity goes to native code as given, and any error it reports is rethrown.
        /// </summary>
        public InstanceStateKindVector(int capacity) : this(fastddsPINVOKE.new_InstanceStateKindVector__SWIG_2(capacity), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// The enum cast does not validate, so a native number with no named member still becomes
        /// an InstanceStateKind.
        /// </summary>
        private InstanceStateKind getitemcopy(int index)
        {
            InstanceStateKind ret = (InstanceStateKind)fastddsPINVOKE.InstanceStateKindVector_getitemcopy(swigCPtr, index);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// Decodes the same way as getitemcopy; for a value type both return independent values.
        /// </summary>
        private InstanceStateKind getitem(int index)
        {
            InstanceStateKind ret = (InstanceStateKind)fastddsPINVOKE.InstanceStateKindVector_getitem(swigCPtr, index);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// The value is encoded as ushort, and index errors from native code are rethrown.
        /// </summary>
        private void setitem(int index, InstanceStateKind val)
        {
            fastddsPINVOKE.InstanceStateKindVector_setitem(swigCPtr, index, (ushort)val);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// A null values passes a zero pointer, and errors are rethrown.
        /// </summary>
        public void AddRange(InstanceStateKindVector values)
        {
            fastddsPINVOKE.InstanceStateKindVector_AddRange(swigCPtr, InstanceStateKindVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Returns a new owned vector, or null when native code returns a zero address; range
        /// errors are rethrown.
        /// </summary>
        public InstanceStateKindVector GetRange(int index, int count)
        {
            IntPtr cPtr = fastddsPINVOKE.InstanceStateKindVector_GetRange(swigCPtr, index, count);
            InstanceStateKindVector ret = (cPtr == IntPtr.Zero) ? null : new InstanceStateKindVector(cPtr, true);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        /// <summary>
        /// index is checked natively, and errors are rethrown.
        /// </summary>
        public void Insert(int index, InstanceStateKind x)
        {
            fastddsPINVOKE.InstanceStateKindVector_Insert(swigCPtr, index, (ushort)x);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void InsertRange(int index, InstanceStateKindVector values)
        {
            fastddsPINVOKE.InstanceStateKindVector_InsertRange(swigCPtr, index, InstanceStateKindVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// This and RemoveRange rethrow native index errors.
        /// </summary>
        public void RemoveAt(int index)
        {
            fastddsPINVOKE.InstanceStateKindVector_RemoveAt(swigCPtr, index);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public void RemoveRange(int index, int count)
        {
            fastddsPINVOKE.InstanceStateKindVector_RemoveRange(swigCPtr, index, count);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Static factory that returns an owned vector built from value and count, or null on a
        /// zero address.
        /// </summary>
        public static InstanceStateKindVector Repeat(InstanceStateKind value, int count)
        {
            IntPtr cPtr = fastddsPINVOKE.InstanceStateKindVector_Repeat((ushort)value, count);
            InstanceStateKindVector ret = (cPtr == IntPtr.Zero) ? null : new InstanceStateKindVector(cPtr, true);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        public void Reverse()
        {
            fastddsPINVOKE.InstanceStateKindVector_Reverse__SWIG_0(swigCPtr);
        }

        /// <summary>
        /// Unlike the parameterless overload, native errors about index or count are rethrown here.
        /// </summary>
        public void Reverse(int index, int count)
        {
            fastddsPINVOKE.InstanceStateKindVector_Reverse__SWIG_1(swigCPtr, index, count);
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Writes the values from index on, and native errors are rethrown.
        /// </summary>
        public void SetRange(int index, InstanceStateKindVector values)
        {
            fastddsPINVOKE.InstanceStateKindVector_SetRange(swigCPtr, index, InstanceStateKindVector.getCPtr(values));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }
    }
}
