using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    /// <summary>
    /// Scenarios of the simulator: each is a visualiser environment, a folder in the install
    /// folder holding ALVETROSimulator.exe (the default one is "Simulator"). Loading one disarms
    /// the motors, restarts the visualiser in that environment, puts the vehicle at rest at the
    /// origin and arms again. The scenario last loaded is saved with the project.
    /// </summary>
    internal class LevelHandler
    {
        private const string VisualiserExecutable = "ALVETROSimulator.exe";

        private readonly SimulatorSE3 simulator;
        private readonly Action<bool> armDisarmMotors;
        private readonly Action<double, double, double, double> initializeState;
        private string currentLevel = "";

        public LevelHandler(SimulatorSE3 simulator, Action<bool> armDisarmMotors, Action<double, double, double, double> initializeState)
        {
            this.simulator = simulator;
            this.armDisarmMotors = armDisarmMotors;
            this.initializeState = initializeState;
        }

        public IEnumerable<string> GetAllLevelNames()
        {
            string installFolder = EUtil.GetInstallFolder();
            if (!Directory.Exists(installFolder))
                return new List<string>();
            return Directory.GetDirectories(installFolder)
                .Where(folder => File.Exists(Path.Combine(folder, VisualiserExecutable)))
                .Select(folder => Path.GetFileName(folder))
                .ToList();
        }

        public void LoadLevel(string name)
        {
            armDisarmMotors(false);
            Simulator.KillSimulatorPrograms();
            Simulator.StartSimulatorPrograms(name, false);
            initializeState(0, 0, 0, 0);
            simulator.t0 = 0;
            armDisarmMotors(true);
            currentLevel = name;
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref currentLevel, "SimulatorLevel", "");
        }
    }
}
