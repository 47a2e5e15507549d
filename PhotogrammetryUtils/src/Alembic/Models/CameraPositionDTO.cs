/*
 * Native layout of one camera pose: a pointer to an ANSI timestamp string, a row-wise 3x3
 * rotation, and a fourth row holding the center.
 */
using System;
using System.Runtime.InteropServices;

namespace PhotogrammetryUtils.Alembic.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraPositionDTO
    {
        public IntPtr timeStamp;
        public double a11;
        public double a12;
        public double a13;

        public double a21;
        public double a22;
        public double a23;

        public double a31;
        public double a32;
        public double a33;

        public double a41;
        public double a42;
        public double a43;
    }
}
