using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    /// <summary>The position of a lidar sensor in the view (east, north, z; the origin until a lidar sets it).</summary>
    public class LidarCoordinateRepresentation
    {
        public EVector3D PositionENZ = new EVector3D();
    }
}
