namespace NaviModel.Pointcloud.Memory
{
    /// <summary>How an octree is split into tiles when it is saved (see OcNode.SaveAsBin).</summary>
    public class PCSaveSettings
    {
        /// <summary>A node with at most this many points is written as one tile.</summary>
        public readonly int maxPointsPerTile;
        /// <summary>Nodes at this depth are written as one tile whatever their number of points.</summary>
        public readonly int maxDepth;

        public PCSaveSettings(int maxPointsPerTile, int maxDepth)
        {
            this.maxPointsPerTile = maxPointsPerTile;
            this.maxDepth = maxDepth;
        }
    }
}
