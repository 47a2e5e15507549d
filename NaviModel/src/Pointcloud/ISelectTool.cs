/*
 * Selection contract that reports whether anything is selected and can invert the selection.
 */
namespace NaviModel.Pointcloud
{
    public interface ISelectTool
    {
        bool SomethingSelected();
        void InvertSelection();
    }
}
