/*
 * Handler signatures for survey mission status messages and vehicle connection status messages.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.MissionPlan
{
    public delegate void SurveyMissionStatusEvent(SurveyMissionStatusMessage m);
    public delegate void VehicleConnectionStatusEvent(VehicleConnectionStatusMessage m);
}
