/*
 * Stands in for a real connection: Open, Close and Send do nothing and report success, and the
 * connection state changes only through SetConnectionState. GetNetworkSettings returns the
 * simulator settings given to the constructor.
 */
using NaviModel.Perio.Network_communication.Network_Settings;
using NaviModel.Perio.Network_communication.Network_Settings.Simulator;

namespace NaviModel.Perio.Network_communication.Simulator
{
    internal class PerioSimulatorPort : BasePerioPort
    {
        private readonly SimulatorNetworkSettings settings;

        public PerioSimulatorPort(SimulatorNetworkSettings settings)
        {
            this.settings = settings;
        }
        public void SetConnectionState(bool connected)
        {
            ConnectionState = connected ? PortConnectionState.Connected : PortConnectionState.Disconnected;
        }

        public override bool Close()
        {
            return true;
        }

        public override INetworkSettings GetNetworkSettings()
        {
            return settings;
        }

        public override bool Open()
        {
            return true;
        }

        /// <summary>
        /// The message is dropped, yet true is returned.
        /// </summary>
        public override bool Send(string message)
        {
            return true;
        }
    }
}
