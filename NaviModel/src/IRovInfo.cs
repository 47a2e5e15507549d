/*
 * ROV information contract. It checks validity, gives a track record for a plane, and returns a
 * rough track as points with matching kp values through out parameters.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
    public interface IRovInfo
    {
        bool IsValid();
        TrackRecord GetRovInfoFromPlane(EPlane plane);
        void GetRoughTrack(out List<EVector3D> vRoughPoints, out List<double> vRoughKps);
    }
}
