/*
 * Native result of reading a point cloud: each array is given as a count with a pointer, plus an
 * error code.
 */
using System;
using System.Runtime.InteropServices;

namespace PhotogrammetryUtils.Alembic.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PointCloudDTO
    {
        public ulong pointsSize;
        public IntPtr points;

        public ulong colorsSize;
        public IntPtr colors;

        public IntPtr geoTransformation;

        public ulong cameraPositionsSize;
        public IntPtr cameraPositions;

        public int errorCode;
    }
}
