/*
 * Turns a docking step into a DOCK1 or DOCK2 command based on the inherited docking state. Any
 * instrument command goes on a preceding INSTRUMENTS line.
 */
namespace NaviModel
{
    using MissionPlan.Behaviors;

    class RovDock : RovDockCommand, IFlatFishBehavior
    {
        public string GetFlatfishExportString()
        {
            string command;

            // DOCK1 is sent for Docking 1 and DOCK2 for Docking 2, as RovDocking sends DOCKING1/DOCKING2.
            if (_dockingState == RovDocking.DockingState.Docking1)
            {
                command = "DOCK1";
            }
            else
            {
                // Any state other than Docking1 produces DOCK2.
                command = "DOCK2";
            }
            var instrumentsCommand = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentsCommand))
            {
                // The INSTRUMENTS line comes first, separated by a newline, so instrument settings
                // go out before the dock command.
                command = "INSTRUMENTS " + instrumentsCommand + "\n" + command;
            }

            return command;
        }
        

        public static new string GetMenuName()
        {
            return "Docking";
        }
    }
}
