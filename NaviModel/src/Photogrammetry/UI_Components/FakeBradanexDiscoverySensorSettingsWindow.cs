/*
 * Holds the choices for a connection's settings and exposes them through the handler as two
 * combos, a string field and an int field. The constructor fills both option lists before
 * ExposeGui can bind them, and each combo stores only the selected position in its index field.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.Collections.Generic;

namespace NaviModel.Photogrammetry.UI_Components
{
    internal class FakeBradanexDiscoverySensorSettingsWindow : Host
    {
        /// <summary>
        /// Both indexes start at 0, so the first entry of each list (hnav and COMM_UNKNOWN) is
        /// selected until the user picks another.
        /// </summary>
        private int navFormatIndex;
        private int protocolIndex;
        private readonly List<string> navFormatOptions = new List<string>();
        private readonly List<string> protocolOptions = new List<string>();
        /// <summary>
        /// The address starts as the IPv4 loopback address.
        /// </summary>
        private string ipAddress = "127.0.0.1";
        private int port = 5566;

        public FakeBradanexDiscoverySensorSettingsWindow()
        {
            InitializeNavFormatOptions();
            InitializeProtocolOptions();
        }

        private void InitializeNavFormatOptions()
        {
            navFormatOptions.Add("hnav");
            navFormatOptions.Add("psonnav");
            navFormatOptions.Add("lnavUTC");
            navFormatOptions.Add("delphins");
            navFormatOptions.Add("rovins");
            navFormatOptions.Add("navlab");
            navFormatOptions.Add("ixbluestd");
            navFormatOptions.Add("phinsstd");
            navFormatOptions.Add("nmea");
        }

        private void InitializeProtocolOptions()
        {
            protocolOptions.Add("COMM_UNKNOWN");
            protocolOptions.Add("UDP_UNICAST");
            protocolOptions.Add("TCP_SERVER");
            protocolOptions.Add("TCP_CLIENT");
        }

        public void ExposeGui(Handler handler)
        {
            // Each field is passed by ref, so edits in the form write straight back to these
            // members.
            handler.Combo("Protocol type", ref protocolIndex, protocolOptions);
            handler.String("IP Address", ref ipAddress, null, true, null, true);
            handler.Int("Port", ref port, "", 1);
            handler.Combo("Nav Format", ref navFormatIndex, navFormatOptions);
        }
    }
}
