/*
 * Result fields of a cable detection: three eigenvector and eigenvalue pairs, centroid, direction,
 * end points, per-point labels and a bounding box. CableCluster starts at -1.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.Lidar
{
    public class CableDetectionDto
    {
        public EVector3D EigenVector1;
        public EVector3D EigenVector2;
        public EVector3D EigenVector3;

        public double EigenValue1;
        public double EigenValue2;
        public double EigenValue3;

        public EVector3D CableCentroid;
        public EVector3D CableDirection;
        public EVector3D CableStart, CableEnd;

        public int CableCluster = -1;
        public List<int> Labels;
        public EBoundingBox BoundingBox;
    }
}
