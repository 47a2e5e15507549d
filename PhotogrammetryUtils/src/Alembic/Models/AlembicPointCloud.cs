/*
 * Managed results of reading an Alembic file: the point cloud with colors and geo transformation,
 * and camera poses with optional timestamps.
 */
using System;
using Alvetro.Common.MGeometry;

namespace PhotogrammetryUtils.Alembic.Models
{
    public class AlembicPointCloud
    {
        public Point3D[] points;
        public ColorRGB[] colors;
        public GeoTransformation geoTransformation;
        public CameraPosition[] cameraPositions;
    }

    public class CameraPosition
    {
        public DateTime? timeStamp;
        public EMatrix rotation;
        public EVector3D center;
    }
}
