/*
 * Behaviour that exports itself as GeoJSON, given a minimum segment length.
 */
namespace NaviModel.MissionPlan.Behaviors
{
    public interface INaviPacBehavior
    {
        string ExportGeoJson(double minSegmentLength);
    }
}
