/*
 * Tracker contract. Keyframes are added and updated by ulong id with an EMatrix transform, a track
 * point is updated with a timestamp_ns value, and a TF drawing offset can be set.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.Photogrammetry
{
    interface ILiveTracker
    {
        void AddKeyframe(ulong id, EMatrix transformation, long timestamp_ns);
        void UpdateTrackPoint(EMatrix transfomration, long timestamp_ns);
        void UpdateTrack(ulong id, EMatrix transformation);
        void AddDrawingOffset(TF H_0_world);
    }
}
