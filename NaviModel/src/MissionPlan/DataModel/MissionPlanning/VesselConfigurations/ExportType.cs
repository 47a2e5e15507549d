/*
 * Export formats for vessel configurations: GeoJSON or GPRTX.
 */
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations
{
    public enum ExportType {
        GeoJSON,
        GPRTX
    };
}
