/*
 * Edit styles PointSelect, Drag and DataInput, numbered 0 to 2.
 */
namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public enum EditStyle
    {
        PointSelect,
        Drag,
        DataInput
    }
}
