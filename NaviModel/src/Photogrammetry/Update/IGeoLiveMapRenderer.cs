/*
 * Contract that takes a TF drawing offset through AddGeoDrawingOffset.
 */
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.Photogrammetry.Update
{
    interface IGeoLiveMapRenderer
    {
        void AddGeoDrawingOffset(TF H_0_world);
    }
}
