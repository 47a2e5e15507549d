namespace NaviModel.MissionPlan.Behaviors
{
    /// <summary>
    /// Marks the mission items an Armada mission offers in its menu (Mission.GetMenu adds it for
    /// Armada vehicles): routes (MissionLine) and waypoints (MissionWaypoint).
    /// </summary>
    public interface IArmadaOiBehavior
    {
    }
}
