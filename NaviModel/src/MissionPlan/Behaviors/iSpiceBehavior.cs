/*
 * Behaviour that produces its Spice export as a string.
 */
namespace NaviModel.MissionPlan.Behaviors
{
    internal interface ISpiceBehavior
    {
        string GetSpiceExportString();
    }
}
