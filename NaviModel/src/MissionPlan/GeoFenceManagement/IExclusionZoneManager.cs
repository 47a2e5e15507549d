/*
 * Internal contract that raises an event when an exclusion zone is created.
 */
using Alvetro.Common.MGeometry;
using NaviModel.Geofences;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    public delegate void ExclusionZoneCreated(ExclusionZone exclusionZone);

    internal interface IExclusionZoneManager
    {
        event ExclusionZoneCreated OnExclusionZoneCreated;
    }
}
