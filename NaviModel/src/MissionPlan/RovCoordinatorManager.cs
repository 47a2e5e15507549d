/*
 * Declares an ENMSelectable subclass with no members of its own, so it carries only what
 * ENMSelectable provides.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.ActionItems;
using static NaviModel.DataModel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.OceanBottomNode;
using IxbeLia.Dto;

namespace NaviModel.MissionPlan
{
    public class RovCoordinatorManager : ENMSelectable
    {
    }
}
