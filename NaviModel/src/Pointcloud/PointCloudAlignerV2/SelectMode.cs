/*
 * Selection modes PointSnap, Waypoint and Area, numbered 0 to 2.
 */
namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public enum SelectMode
    {
        PointSnap,
        Waypoint,
        Area
    }
}
