/*
 * Lists the kinds of exclusion zone: pipe or column.
 */
namespace NaviModel.Geofences
{
    public enum ExclusionZoneTypes
    {
        Pipe,
        Column
    }
}
