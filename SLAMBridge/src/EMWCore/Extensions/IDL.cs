using Alvetro.Common.MGeometry;

namespace EMWCore.Extensions.IDL
{
    /// <summary>
    /// Conversions of geometry values into the plain arrays the IDL array types are filled from.
    /// </summary>
    public static class IDLExtensions
    {
        /// <summary>
        /// The matrix elements in their stored (row by row) order, as a copy.
        /// </summary>
        public static double[] toArray(this EMatrix matrix)
        {
            return (double[])matrix.GetData().Clone();
        }

        /// <summary>
        /// The elements of the top-left block, e.g. the 3x3 rotation of a 4x4 transform.
        /// </summary>
        public static double[] toArray(this EMatrix.EMatrixBlock block)
        {
            return block[0, 0].toArray();
        }
    }
}
