/*
 * Native layout of a 4x4 geo transformation, stored as sixteen doubles in row order with a11
 * first. Its field order must match the native struct, because it is read with
 * Marshal.PtrToStructure. ToEMatrix adds the values to a new 4x4 EMatrix in the same order, a11
 * through a44.
 */
using System.Runtime.InteropServices;
using Alvetro.Common.MGeometry;

namespace PhotogrammetryUtils.Alembic.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GeoTransformation
    {
        public double a11;
        public double a12;
        public double a13;
        public double a14;

        public double a21;
        public double a22;
        public double a23;
        public double a24;

        public double a31;
        public double a32;
        public double a33;
        public double a34;

        public double a41;
        public double a42;
        public double a43;
        public double a44;

        public EMatrix ToEMatrix()
        {
            return new EMatrix(4, 4)
            {
                this.a11,
                this.a12,
                this.a13,
                this.a14,
                this.a21,
                this.a22,
                this.a23,
                this.a24,
                this.a31,
                this.a32,
                this.a33,
                this.a34,
                this.a41,
                this.a42,
                this.a43,
                this.a44,
            };
        }
    }
}
