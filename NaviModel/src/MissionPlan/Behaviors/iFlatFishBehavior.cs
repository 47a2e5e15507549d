/*
 * Behaviour that produces its export string through GetFlatfishExportString.
 */
namespace NaviModel.MissionPlan.Behaviors
{
    internal interface IFlatFishBehavior
    {
        string GetFlatfishExportString();
    }
}
