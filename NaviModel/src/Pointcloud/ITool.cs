/*
 * Tool contract with Enable and Disable calls.
 */
namespace NaviModel.Pointcloud
{
    public interface ITool
    {
        void Enable();
        void Disable();
    }
}
