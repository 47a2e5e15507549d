/*
 * Adapts a NaviPac-connected vehicle to mission control. The constructor links position, gyro and
 * pitch to the vehicle. Pause, abort and start act only on the held VehicleMissionSettings.
 */
using System.Linq;
using CaltaTec;
using NaviModel.NaviPac;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems;

public class MobulaRovVessel : E3DLink, IMissionControlCoordinator
{
    private VehicleMissionSettings _settings = new VehicleMissionSettings();

    public MobulaRovVessel(NaviPacConnectionObject vehicle)
    {
        SetLinks(vehicle);
    }

    public void SetLinks(NaviPacConnectionObject vehicle)
    {
        SetPositionLink(vehicle);
        SetGyroLink(vehicle, nameof(vehicle.Gyro));
        SetPitchLink(vehicle, nameof(vehicle.Pitch));
    }

    public void SetMissionSettings()
    {
    }

    public VehicleMissionSettings GetMissionSettings()
    {
        return _settings;
    }

    public void PauseMission()
    {
        _settings.PauseMission();
    }

    public void SendAbort()
    {
        _settings.AbortMission();
    }

    public void StartMission(MissionControlItem m)
    {
        // m must be a Mission, because the as-cast yields null otherwise and reading Id then
        // throws.
        _settings.SetCurrentMission((m as Mission).Id);
        var waypoints = m.getSelectables<MissionControlItem>();

        // The waypoint ids are stored in selection order.
        _settings.SetWaypoints(waypoints.Select(o => o.Id).ToList());
        // The current waypoint is the first one, or null when the mission has none.
        var current = waypoints.FirstOrDefault();
        _settings.SetCurrent(current?.Id);

        _settings.StartMission();
    }

    public void SendMission(MissionControlItem m)
    {
    }
}
