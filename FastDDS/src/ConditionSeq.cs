/*
 * Wraps a native sequence of conditions as a read-only indexed collection. Count and the indexer
 * each call into native code, and enumeration walks indices from zero up to Count.
 */
namespace FastDDS {

public class ConditionSeq : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ConditionSeq(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(ConditionSeq obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(ConditionSeq obj) {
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

  ~ConditionSeq() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ConditionSeq(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// A sequence built with this constructor owns its native storage.
  /// </summary>
  public ConditionSeq() : this(fastddsPINVOKE.new_ConditionSeq(), true) {
  }

public int Count {
    get {
      // Read fresh on every access, so the value follows any native change to the sequence.
      return fastddsPINVOKE.ConditionSeq_size(swigCPtr);
    }
  }

  public Condition this[int index] {
    get {
      // Each access makes a new non-owning Condition wrapper, so two reads of one index give
      // distinct objects over the same native condition, and disposing them never deletes it. The
      // index goes to native code as given.
      return new Condition(fastddsPINVOKE.ConditionSeq_getitem(swigCPtr, index), false);
    }
  }

  /// <summary>
  /// Having GetEnumerator is enough for foreach even though the class does not implement
  /// IEnumerable; Count is re-read on each pass of the loop.
  /// </summary>
  public global::System.Collections.Generic.IEnumerator<Condition> GetEnumerator() {
    for (int i = 0; i < Count; i++)
      yield return this[i];
  }

}

}
