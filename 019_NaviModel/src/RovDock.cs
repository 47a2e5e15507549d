namespace NaviModel
{
    using MissionPlan.Behaviors;

    /// <summary>
    /// Docking step; the exported command depends on whether docking has completed.
    /// </summary>
    class RovDock : RovDockCommand, IFlatFishBehavior
    {
        public string GetFlatfishExportString()
        {
            string command;

            // DOCK1 is sent once docking is Completed; every other state sends DOCK2.
            if (_dockingState == DockingStates.Completed)
            {
                command = "DOCK1";
            }
            else
            {
                command = "DOCK2";
            }
            var instrumentsCommand = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentsCommand))
            {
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
