/*
 * Contract that pairs CopyKeyframes with CanCopy, which reports as a bool whether a copy may run.
 */
namespace NaviModel.Photogrammetry
{
    public interface IKeyframeCopyHandler
    {
        void CopyKeyframes();
        bool CanCopy();
    }
}
