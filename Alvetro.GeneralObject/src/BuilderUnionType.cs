using System.Runtime.InteropServices;

namespace Alvetro.GeneralObject
{
    /// <summary>
    /// The numeric value of a BuilderRecord item: one storage read as an int, a float or a double,
    /// whichever the item was built with.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BuilderUnionType
    {
        [FieldOffset(0)] public int IntValue;
        [FieldOffset(0)] public float FloatValue;
        [FieldOffset(0)] public double DoubleValue;
    }
}
