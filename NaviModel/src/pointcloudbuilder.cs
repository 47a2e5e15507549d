using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;

namespace NaviModel
{
    /// <summary>
    /// Collects the accepted raw points it is handed into an in-memory octree cloud (cm, as the
    /// survey's own point cloud), which end() adds to the project.
    /// </summary>
    public class pointcloudbuilder : DBPointHandler
    {
        private readonly MemoryPointCloud pc;
        private readonly MemoryPointCloud.OcNode root;

        public pointcloudbuilder(string name)
        {
            pc = new MemoryPointCloud(name, MemoryPointCloud.PointCloudType.OcTree, out root);
        }

        public bool handleRawPoint(DatabaseRecord p)
        {
            if (!p.IsRejected)
                root.AddPointParallel(new rgbiPoint { x = p.E_cm, y = p.N_cm, z = p.depth_cm });
            return true;
        }

        public void end()
        {
            pc.Init(root, null, null, true);
            MemoryPointCloud.addPointCloud(pc);
        }
    }
}
