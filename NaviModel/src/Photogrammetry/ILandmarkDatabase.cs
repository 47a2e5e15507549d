/*
 * Landmark store contract that adds colored points under a ulong id, applies a LoopUpdate, starts
 * a database from a name and a number, and takes a TF drawing offset.
 */
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.Photogrammetry
{
    interface ILandmarkDatabase
    {
        void Add(IDL.ALVETRO.VSLAM.ColoredPoints_t landmarks, ulong id);
        void Update(IDL.ALVETRO.VSLAM.LoopUpdate loopUpdate);
        void CreateNewDatabase(string name, int lcNumber);
        void AddDrawingOffset(TF H_0_world);
    }
}
