/*
 * Applies each loop update straight to the landmark database through Update, never reports a loop
 * closure as running, and ignores run parameters and drawing offsets.
 */
using static Alvetro.Common.MGeometry.SE3;
using IDL.ALVETRO.VSLAM;

namespace NaviModel.Photogrammetry.Update
{
    class LoopClosureDeleteAddStrategy : ILoopClosureDatabaseStrategy
    {
        public void Perform(LoopUpdate loopUpdate, ILandmarkDatabase landmarkDatabase)
        {
            landmarkDatabase.Update(loopUpdate);
        }

        public void SetNewRunParams(string pcName) { }

        public bool IsLoopClosureRunning()
        {
            return false;
        }

        public void AddDrawingOffset(TF H_0_world)
        {
        }
    }
}
