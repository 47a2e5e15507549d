/*
 * Stateless settings for the simulator connection: serialization writes an empty Simulator
 * element, deserialization ignores its input, the GUI shows only a label, and the dynamic grid
 * gets no rows.
 */
using System.Xml.Linq;

using static SelroNor.AutoControl;

namespace NaviModel.Perio.Network_communication.Network_Settings.Simulator
{
    internal class SimulatorNetworkSettings : INetworkSettings
    {
        public static SimulatorNetworkSettings GetDefaultSettings()
        {
            return new SimulatorNetworkSettings();
        }

        public void Deserialize(XElement root)
        {
            return;
        }

        public void ExposeGui(Handler handler)
        {
            handler.Label("No settings available for simulator");
        }

        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            return;
        }

        public XElement Serialize()
        {
            return new XElement("Simulator");
        }
    }
}
