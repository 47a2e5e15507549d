/*
 * Exports a dive step as a "WPTMOVE_DIVE" command built from the base class's spice string. Any
 * instrument command goes on a SIGNAL line ahead of it.
 */
namespace NaviModel
{
    using static SelroNor.AutoControl;
    using MissionPlan.Behaviors;


    class RovDiveSpecial : RovDiveSurfaceBase, ISpiceBehavior
    {
        public static new string s_GetTypeName()
        {
            return "DiveBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public string GetSpiceExportString()
        {
            var command = "WPTMOVE_DIVE " + GetSpiceString();
            var instrumentsCommand = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentsCommand))
            {
                // The SIGNAL line comes first, separated by a newline, so instruments are
                // signalled before the dive move.
                command = "SIGNAL " + instrumentsCommand + "\n" + command;
            }

            return command;
        }
        

        public static new string GetMenuName()
        {
            return "Dive";
        }
    }
}
