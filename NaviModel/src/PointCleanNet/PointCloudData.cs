/*
 * Plain x, y, z coordinates of one point, paired with PointCleanNetData by index.
 */
namespace NaviModel.PointCleanNet
{
    public class PointCloudData
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
