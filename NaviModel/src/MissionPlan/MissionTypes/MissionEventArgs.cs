/*
 * Carries the started mission and its vehicle mission settings to mission-started event handlers.
 */
using System;

namespace NaviModel.MissionPlan.MissionTypes
{
    public class MissionEventArgs : EventArgs
    {
        public Mission Mission { get; set; }

        public VehicleMissionSettings Settings { get; set; }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
