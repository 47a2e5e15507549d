/*
 * Wraps a native sample-lost status object as a subclass of BaseStatus. The internal constructor
 * hands an upcast pointer to the base and keeps the pointer of its own type in swigCPtr. Ownership
 * uses the swigCMemOwn flag inherited from the base. Dispose deletes through this class's own
 * delete call and then lets the base dispose.
 */
namespace FastDDS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    public class SampleLostStatus : BaseStatus {
    /// <summary>
    /// Pointer typed for this class, kept separately from the upcast pointer the base class holds.
    /// </summary>
    private HandleRef swigCPtr;

    /// <summary>
    /// The base receives the pointer after SampleLostStatus_SWIGUpcast, while this class keeps the
    /// original pointer for its own native calls.
    /// </summary>
    internal SampleLostStatus(IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.SampleLostStatus_SWIGUpcast(cPtr), cMemoryOwn) {
      swigCPtr = new HandleRef(this, cPtr);
    }

    internal static HandleRef getCPtr(SampleLostStatus obj)
        {
            return obj?.swigCPtr ?? new HandleRef(null, IntPtr.Zero);
        }

        /// <summary>
        /// Gives up ownership through the inherited flag and disposes; it throws when the wrapper
        /// does not own the memory.
        /// </summary>
        internal static HandleRef swigRelease(SampleLostStatus obj)
        {
            if (obj != null)
            {
                if (!obj.swigCMemOwn)
                {
                    throw new ApplicationException("Cannot release ownership as memory is not owned");
                }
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

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        // The inherited flag is cleared before this class deletes, so the base
                        // Dispose that follows sees a non-owning wrapper and does not delete the
                        // same object again.
                        swigCMemOwn = false;
                        fastddsPINVOKE.delete_SampleLostStatus(swigCPtr);
                    }
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                // Runs after this class's cleanup, so the base can zero its own handle.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates a new native status object and owns it through the base constructor's ownership
        /// flag.
        /// </summary>
        public SampleLostStatus() : this(fastddsPINVOKE.new_SampleLostStatus(), true) {
  }

}
}
