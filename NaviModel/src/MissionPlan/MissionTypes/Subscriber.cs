/*
 * Handles mission-started events by printing the mission's Id and the current waypoint ID from its
 * settings to the console.
 */
using System;

namespace NaviModel.MissionPlan.MissionTypes
{
    public class Subscriber
    {
        public void HandleMissionStarted(object sender, MissionEventArgs e)
        {
            Console.WriteLine("Mission started event received:");
            Console.WriteLine("Mission: " + e.Mission.Id);
            Console.WriteLine("Settings: " + e.Settings.GetCurrentWaypointID());
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
