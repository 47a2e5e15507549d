/*
 * Wraps one native instance-handle object held through swigCPtr and uses the same ownership flag,
 * release and dispose scheme as the vector wrappers. Equality, hashing and text all come from
 * native calls, so two distinct wrapper objects count as equal whenever native Equals says so. The
 * == operator settles reference identity and null before it calls native Equals. value and
 * get_guid return non-owning wrappers whose Dispose deletes nothing.
 */
namespace FastDDS
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class used to represent a data-sample instance.
    ///
    /// Its value depends on the DDS topic's @ref KEY fields, so each data-sample instance has a unique InstanceHandle_t.
    ///
    /// When topics don't include a @ref KEY, all data-sample instances have the same InstanceHandle_t.
    /// </summary>
    public class InstanceHandle_t : IDisposable, IEquatable<InstanceHandle_t>
    {
        /// <summary>
        /// Native address of the handle, zeroed after Dispose.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// Decides whether Dispose or the finalizer deletes the native object.
        /// </summary>
        protected bool swigCMemOwn;

        internal InstanceHandle_t(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// Public here, unlike the vector versions; null maps to a zero handle.
        /// </summary>
        public static HandleRef getCPtr(InstanceHandle_t obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Hands ownership to the caller and throws if this wrapper does not own its object.
        /// </summary>
        internal static HandleRef swigRelease(InstanceHandle_t obj)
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

        ~InstanceHandle_t()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        swigCMemOwn = false;
                        fastddsPINVOKE.delete_InstanceHandle_t(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
            }
        }

        #region IEquatable<InstanceHandle_t> implementation
        /// <summary>
        /// For null or any other type, the as cast yields null and the method returns false without
        /// a native call.
        /// </summary>
        public override bool Equals(object obj)
        {
            InstanceHandle_t other = obj as InstanceHandle_t;
            return (other != null) && Equals(other);
        }

        public override string ToString()
        {
            return get_string();
        }

        /// <summary>
        /// The hash comes from native code, like equality.
        /// </summary>
        public override int GetHashCode()
        {
            return get_hash();
        }

        /// <summary>
        /// Both null gives true via ReferenceEquals, and exactly one null gives false. Two live
        /// wrappers defer to native Equals.
        /// </summary>
        public static bool operator ==(InstanceHandle_t h1, InstanceHandle_t h2)
        {
            if (ReferenceEquals(h1, h2))
            {
                return true;
            }
            if (ReferenceEquals(h1, null) || ReferenceEquals(h2, null))
            {
                return false;
            }
            return h1.Equals(h2);
        }

        public static bool operator !=(InstanceHandle_t h1, InstanceHandle_t h2)
        {
            return !(h1 == h2);
        }
        #endregion

        /// <summary>
        /// The setter passes the new value's address, or zero for null. The getter wraps the
        /// returned address without ownership, or yields null for zero.
        /// </summary>
        public InstanceHandleValue_t value
        {
            set
            {
                fastddsPINVOKE.InstanceHandle_t_value_set(swigCPtr, InstanceHandleValue_t.getCPtr(value));
            }

            get
            {
                IntPtr cPtr = fastddsPINVOKE.InstanceHandle_t_value_get(swigCPtr);
                return (cPtr == IntPtr.Zero) ? null : new InstanceHandleValue_t(cPtr, false);
            }
        }

        public InstanceHandle_t() : this(fastddsPINVOKE.new_InstanceHandle_t__SWIG_0(), true)
        {
        }

        /// <summary>
        /// Makes an owned native copy; a null source passes a zero pointer, and errors are
        /// rethrown.
        /// </summary>
        public InstanceHandle_t(InstanceHandle_t ihandle) : this(fastddsPINVOKE.new_InstanceHandle_t__SWIG_1(InstanceHandle_t.getCPtr(ihandle)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        /// <summary>
        /// Builds a handle from a GUID_t; this wrapper owns the result.
        /// </summary>
        public InstanceHandle_t(GUID_t guid) : this(fastddsPINVOKE.new_InstanceHandle_t__SWIG_2(GUID_t.getCPtr(guid)), true)
        {
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
        }

        public bool isDefined()
        {
            return fastddsPINVOKE.InstanceHandle_t_isDefined(swigCPtr);
        }

        public void clear()
        {
            fastddsPINVOKE.InstanceHandle_t_clear(swigCPtr);
        }

        /// <summary>
        /// The returned GUID_t wrapper does not own its native object, so disposing it frees
        /// nothing.
        /// </summary>
        public GUID_t get_guid()
        {
            return new GUID_t(fastddsPINVOKE.InstanceHandle_t_get_guid(swigCPtr), false);
        }

        /// <summary>
        /// A null other reaches native code as a zero pointer, and errors are rethrown.
        /// </summary>
        public bool Equals(InstanceHandle_t other)
        {
            bool ret = fastddsPINVOKE.InstanceHandle_t_Equals(swigCPtr, InstanceHandle_t.getCPtr(other));
            if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
            return ret;
        }

        private string get_string()
        {
            return fastddsPINVOKE.InstanceHandle_t_get_string(swigCPtr);
        }

        private int get_hash()
        {
            return fastddsPINVOKE.InstanceHandle_t_get_hash(swigCPtr);
        }

    }
}
