/*
 * Contract with a single parameterless call, EngageCameraFollow.
 */
namespace NaviModel.Photogrammetry
{
    internal interface ICameraFollowController
    {
        void EngageCameraFollow();
    }
}
