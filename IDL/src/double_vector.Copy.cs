/*
 * Adds copy-out methods to the native sequence and array wrappers. Each allocates a managed array
 * and fills it with one native getitem call per element, so the result stays valid after the
 * wrapper is disposed.
 */
namespace IDL {

/// <summary>
/// Copies the native sequences of numbers into managed arrays.
/// </summary>
public partial class double_vector {
  public double[] ToArrayCopy() {
    var result = new double[csharp_fastdds_idlPINVOKE.double_vector_size(swigCPtr)];
    for (int i = 0; i < result.Length; i++)
      result[i] = csharp_fastdds_idlPINVOKE.double_vector_getitem(swigCPtr, i);
    return result;
  }
}

public partial class float_vector {
  public float[] ToArrayCopy() {
    var result = new float[csharp_fastdds_idlPINVOKE.float_vector_size(swigCPtr)];
    for (int i = 0; i < result.Length; i++)
      result[i] = csharp_fastdds_idlPINVOKE.float_vector_getitem(swigCPtr, i);
    return result;
  }
}

public partial class double_16_array {
  public double[] ToArray() {
    // The length is fixed at 16 rather than asked for, so no size call is made.
    var result = new double[16];
    for (int i = 0; i < result.Length; i++)
      result[i] = csharp_fastdds_idlPINVOKE.double_16_array_getitem(swigCPtr, i);
    return result;
  }
}

}
