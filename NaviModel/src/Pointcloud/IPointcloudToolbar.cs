/*
 * Toolbar contract for point cloud editing, with one parameterless call per action, such as
 * saving, point size, selection edits, alignment and registration. It also has setters for the
 * transform and select tools, and getters for the select tool, the current tool and the child
 * items as an ArrayList.
 */
namespace NaviModel.Pointcloud
{
    public interface IPointcloudToolbar
    {
        void onSaveAsXYZ();
        void onIncreasePointSize();
        void onDecreasePointSize();
        void onDisableTool();
        void setTransformTool();
        void setSelectTool();
        void onRejectSelection();
        void onOptimizePointCloud();
        void onPointCloudAlign();
        void onPointcloudCopySelection();
        void onCutoutSelection();
        void onPointCloudInvertSelection();
        void onPointcloudLevelToSelection();
        void onPointcloudSnapWall();
        void onPointcloudRadiusRegion();
        void onPointcloudAttributeSelect();
        void onPointcloudAutoRegister();
        ISelectTool GetSelectTool();
        PointCloudTools GetCurrentTool();
        System.Collections.ArrayList GetChildren();
    }
    /// <summary>
    /// Current toolbar tool, None (0), Manipulator (1) or Selector (2).
    /// </summary>
    public enum PointCloudTools
    {
        None,
        Manipulator,
        Selector
    }
}
