namespace NaviModel.Pointcloud.Memory
{
    /// <summary>One tile file written by OcNode.SaveAsBin.</summary>
    public class OcTile
    {
        /// <summary>"r" followed by the child index (0..7) of every level below the root; the file is name + ".bin".</summary>
        public string name;
        public int pointCount;
        /// <summary>Corners of the node's bounding box (x, y, z in centimetres).</summary>
        public double[] min, max;
    }
}
