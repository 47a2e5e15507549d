/*
 * Defines a surface behavior on top of RovDiveSurfaceBase that supplies its type name, its menu
 * name and a Spice text export.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using NaviModel.ActionItems;
using static SelroNor.AutoControl;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using Alvetro.Common.ESerializer;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.MissionTypes;

namespace NaviModel
{
    /// <summary>
    /// Moves rov. to the surface
    /// </summary>
    /// 

    class RovSurface : RovDiveSurfaceBase, IAlvetroRovBehavior, ISpiceBehavior
    {
        public static string s_GetTypeName()
        {
            return "SurfaceBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public string GetSpiceExportString()
        {
            // The command is "WPTMOVE_SURFACE" followed by the base class's Spice string. A
            // non-empty instruments string adds a "SIGNAL …" line before it, separated by a
            // newline.
            string s = "WPTMOVE_SURFACE " + GetSpiceString();
            string s4 = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(s4)) s = "SIGNAL " + s4 + "\n" + s;

            return s;
        }

        public static string GetMenuName()
        {
            return "Surface";
        }
    }
}
