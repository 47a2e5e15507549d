/*
 * Stores one cell's points as a flat x,y,z float array, each with its raw point index. Both arrays
 * are created on the first add and doubled when full.
 */
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel.EC3D
{
    public class CellNodeInformation
    {
        public double size;
        public EVector3D centerPoint;
        public CellNodeInformation[] childNodes;
        public int pointCount;
        public float[] points;
        public int[] pointDBRawPointIndex;
        public int _arraysize;
        public CellNodeInformation(EVector3D centerPos, double resolution)
        {
            centerPoint = centerPos;
            size = resolution;
        }
        public void addPoint(double x, double y, double z, int rawPointindex)
        {
            if (points == null)
            {
                points = new float[65536];
                // One index slot per stored triplet: 65536 / 3 + 1 = 21846.
                pointDBRawPointIndex = new int[65536 / 3 + 1];
                _arraysize = 65536;
            }
            int count = 3 * pointCount;
            // Grows when the last slot of the next triplet would not fit. For example, with
            // pointCount 21845, count is 65535 and 65537 >= 65536, so both arrays double.
            if ((count + 2) >= _arraysize)
            {
                _arraysize *= 2;
                Array.Resize(ref points, _arraysize);
                Array.Resize(ref pointDBRawPointIndex, pointDBRawPointIndex.Length * 2);
            }
            // Doubles are stored as float offsets from centerPoint, so large absolute coordinates
            // keep their fine detail.
            points[count] = (float)(x - centerPoint.x);
            points[count + 1] = (float)(y - centerPoint.y);
            points[count + 2] = (float)(z - centerPoint.z);
            pointDBRawPointIndex[pointCount] = rawPointindex;
            pointCount += 1;
        }
        public void addPoint(float x, float y, float z, int rawPointindex)
        {
            if (points == null)
            {
                points = new float[65536];
                pointDBRawPointIndex = new int[65536 / 3 + 1];
                _arraysize = 65536;
            }
            int count = 3 * pointCount;
            if ((count + 2) >= _arraysize)
            {
                _arraysize *= 2;
                Array.Resize(ref points, _arraysize);
                Array.Resize(ref pointDBRawPointIndex, pointDBRawPointIndex.Length * 2);
            }
            // Unlike the double overload, the values are stored unchanged, with no center
            // subtracted.
            points[count] = x;
            points[count + 1] = y;
            points[count + 2] = z;
            pointDBRawPointIndex[pointCount] = rawPointindex;
            pointCount += 1;
        }
    }
}
