/*
 * Contract for connection settings that can be shown in a GUI through a Handler, fill a
 * dynamicGridContent, and round-trip through XML with Serialize and Deserialize.
 */
using System.Xml.Linq;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.Perio.Network_communication.Network_Settings
{
    internal interface INetworkSettings
    {
        void ExposeGui(Handler handler);
        XElement Serialize();
        void Deserialize(XElement root);
        void GetDynamicGrid(dynamicGridContent dgc);
    }
}
