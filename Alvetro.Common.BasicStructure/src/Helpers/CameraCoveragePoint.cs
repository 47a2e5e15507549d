using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure.Helpers
{
    /// <summary>
    /// A point of a 3D model's point cloud checked for camera coverage: its position, its index in
    /// the model node and the node's internal id.
    /// </summary>
    public class CameraCoveragePoint : IVector3DConvertable
    {
        public double x, y, z;
        public int nodeIndex;
        public long nodeInternalID;

        public CameraCoveragePoint(double x, double y, double z, int nodeIndex, long nodeInternalID)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.nodeIndex = nodeIndex;
            this.nodeInternalID = nodeInternalID;
        }

        public EVector3D ToEVector3D_m()
        {
            return new EVector3D(x, y, z);
        }

        public EVector3D ToEVector3D_cm()
        {
            return ToEVector3D_m() * 100;
        }
    }
}
