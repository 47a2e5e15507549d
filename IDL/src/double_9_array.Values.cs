namespace IDL {

/// <summary>
/// Fills a new array of 9 doubles from the given values, in order.
/// </summary>
public partial class double_9_array {
  public double_9_array(double[] values) : this(csharp_fastdds_idlPINVOKE.new_double_9_array__SWIG_0(), true) {
    for (int i = 0; i < values.Length && i < 9; i++)
      csharp_fastdds_idlPINVOKE.double_9_array_setitem(swigCPtr, i, values[i]);
  }

  public double[] ToArray() {
    var result = new double[9];
    for (int i = 0; i < result.Length; i++)
      result[i] = csharp_fastdds_idlPINVOKE.double_9_array_getitem(swigCPtr, i);
    return result;
  }
}

}
