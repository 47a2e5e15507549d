namespace NaviModel.MissionPlan.Behaviors
{
    /// <summary>
    /// Marks the behaviours an Alvetro ROV mission offers and exports (Mission.GetExportTypes,
    /// MissionVehicle's behaviour menu list every type implementing it).
    /// </summary>
    public interface IAlvetroRovBehavior
    {
    }
}
