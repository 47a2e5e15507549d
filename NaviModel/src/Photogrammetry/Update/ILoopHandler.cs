/*
 * Contract that takes a TF drawing offset through AddDrawingOffset.
 */
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.Photogrammetry.Update
{
    interface ILoopHandler
    {
        void AddDrawingOffset(TF H_0_world);
    }
}
