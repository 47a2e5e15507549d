using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        public partial class OcNode
        {
            /// <summary>
            /// Builds the tree under this node from the points, as Init does for a new cloud: the points go to their
            /// cells, every node prepares its points and the bounding boxes are computed (the tree is not optimised,
            /// so this node stays the root).
            /// </summary>
            public void Populate(IEnumerable<rgbiPoint> points)
            {
                foreach (var point in points)
                    AddPointParallel(point);
                var nodes = new List<OcNode>();
                GetAllNodes(ref nodes);
                nodes.AsParallel().ForAll(node => node.PreparePointsParrallel());
                UpdateBoundingBox();
            }
        }
    }
}
