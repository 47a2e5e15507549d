namespace IDL {

/// <summary>
/// Fills a new array of 16 doubles from the given values, in order.
/// </summary>
public partial class double_16_array {
  public double_16_array(double[] values) : this(csharp_fastdds_idlPINVOKE.new_double_16_array__SWIG_0(), true) {
    for (int i = 0; i < values.Length && i < 16; i++)
      csharp_fastdds_idlPINVOKE.double_16_array_setitem(swigCPtr, i, values[i]);
  }
}

}
