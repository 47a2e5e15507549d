/*
 * Behaviour that produces its SaberTooth export as an XML element.
 */
using NaviModel.MissionPlan.MissionItems;
using System.Xml.Linq;

namespace NaviModel.MissionPlan.Behaviors
{
    internal interface iSaberToothBehavior
    {
        XElement GetSaberToothExportString();
    }
}
