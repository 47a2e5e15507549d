/*
 * Event handler signature that passes the sender and MissionEventArgs when a mission starts.
 */
using NaviModel.MissionPlan.MissionTypes;

namespace NaviModel
{
    public delegate void MissionStartedEventHandler(object sender, MissionEventArgs e);
}
