/*
 * Native layout of one point as three doubles.
 */
using System.Runtime.InteropServices;

namespace PhotogrammetryUtils.Alembic.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Point3D
    {
        public double x;
        public double y;
        public double z;
    }
}
