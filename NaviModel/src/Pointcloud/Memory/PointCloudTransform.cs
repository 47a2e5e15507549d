namespace NaviModel.Pointcloud.Memory
{
    /// <summary>Applies a position transform (in metres) to points held in centimetres.</summary>
    internal static class PointCloudTransform
    {
        public static rgbiPoint Apply(IPosTransform transform, rgbiPoint p)
        {
            transform.transform(p.x * 0.01, p.y * 0.01, p.z * 0.01, out double x, out double y, out double z);
            p.x = x * 100;
            p.y = y * 100;
            p.z = z * 100;
            return p;
        }
    }
}
