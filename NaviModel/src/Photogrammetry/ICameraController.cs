/*
 * Contract that takes a camera pose as an EMatrix through SetPose.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    interface ICameraController
    {
        void SetPose(EMatrix pose);
    }
}
