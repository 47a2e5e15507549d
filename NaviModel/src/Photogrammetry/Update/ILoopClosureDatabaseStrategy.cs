/*
 * Strategy contract that applies a LoopUpdate to an ILandmarkDatabase, takes new run parameters as
 * a pcName string, reports whether loop closure is running, and takes a TF drawing offset.
 */
using static Alvetro.Common.MGeometry.SE3;
using IDL.ALVETRO.VSLAM;

namespace NaviModel.Photogrammetry.Update
{
    interface ILoopClosureDatabaseStrategy
    {
        void Perform(LoopUpdate loopUpdate, ILandmarkDatabase landmarkDatabase);
        void SetNewRunParams(string pcName);
        bool IsLoopClosureRunning();
        void AddDrawingOffset(TF H_0_world);
    }
}
