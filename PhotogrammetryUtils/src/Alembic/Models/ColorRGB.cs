/*
 * Native layout of one point color as three doubles.
 */
using System.Runtime.InteropServices;

namespace PhotogrammetryUtils.Alembic.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorRGB
    {
        public double r;
        public double g;
        public double b;
    }
}
