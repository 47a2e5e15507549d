/*
 * Contract for coordinating a vehicle mission: settings, send, start, pause and abort.
 */
using NaviModel.MissionPlan;

namespace NaviModel
{
    public interface IMissionControlCoordinator
    {
        void SetMissionSettings();
        VehicleMissionSettings GetMissionSettings();
        void PauseMission();
        void SendMission(MissionControlItem m);
        void SendAbort();
        void StartMission(MissionControlItem m);
    }
}
