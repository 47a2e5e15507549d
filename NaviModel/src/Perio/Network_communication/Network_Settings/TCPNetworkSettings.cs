/*
 * Holds the IP address and port text for a TCP radio link and moves them between the editing GUI,
 * an XML element and a read-only grid. The GUI checks the IP against every TCP radio the manager
 * knows of and the port against a numeric range, while Serialize and Deserialize use the same
 * element names, so a written TCP element reads back. Both values stay strings; the port is turned
 * into a number only while validating.
 */
using System;
using System.Xml.Linq;

using static SelroNor.AutoControl;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Network_Settings.Simulator;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Network_communication.Network_Settings
{
    internal class TCPNetworkSettings : INetworkSettings
    {
        private readonly PerioManager manager;

        private const string XmlTCPHeader = "TCP";
        private const string XmlPort = "Port";
        private const string XmlIP = "IP";

        private const string DefaultIP = "127.0.0.1";
        private const string DefaultPort = "12345";

        public string IP = DefaultIP;
        public string Port = DefaultPort;

        public TCPNetworkSettings(PerioManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Gives the same values as the field initializers.
        /// </summary>
        public static TCPNetworkSettings GetDefaultSettings(PerioManager manager)
        {
            return new TCPNetworkSettings(manager)
            {
                IP = DefaultIP,
                Port = DefaultPort
            };
        }

        /// <summary>
        /// Checks the field being edited against every TCP radio. The port it compares is the
        /// current Port field, not the one being typed. Returns null when valid or an error message
        /// otherwise.
        /// </summary>
        private string IsEndPointValid(string input)
        {
            // IPAddress.TryParse decides the format, so text that is not an address returns before
            // any radio is checked.
            if (!System.Net.IPAddress.TryParse(input, out _)) return $"Invalid IP address";

            foreach (IRadio radio in manager.GetRadios())
            {
                if (radio.Settings.ProtocolType == RadioProtocolType.TCP)
                {
                    TCPNetworkSettings settings = radio.GetNetworkSettings() as TCPNetworkSettings;

                    string enteredIP = settings.IP;
                    // Throws FormatException here, outside the try, if a stored radio's port is
                    // not numeric.
                    int enteredPort = int.Parse(settings.Port);

                    try
                    {
                        // A non-numeric current Port, such as "abc", returns "Invalid port" at the
                        // first TCP radio found; with no TCP radios the loop never runs and null
                        // is returned.
                        int port = int.Parse(Port);

                        if (enteredIP.Equals(input) && enteredPort == port) return "A radio with entered IP and port already exist.";
                    }
                    catch(System.Exception)
                    {
                        return "Invalid port";
                    }
                }
            }

            return null;
        }

        private string IsPortValid(string input)
        {
            // Returns null when the port is valid. Accepted values are 1024 to 65535, so "1023"
            // and "70000" are both rejected.
            if (string.IsNullOrEmpty(input)) return "Invalid port. Must contain at least 4 digits, and be above 1024";

            // Text too large for an int, such as "99999999999", fails TryParse and gets the
            // numbers-only message, not the range message.
            if (int.TryParse(input, out int value))
            {
                if (value < 1024 || value > 65535) return "Invalid port. Valid ports are between 1024 and 65535";
                
                return null;
            }
            else
            {
                return "Invalid port. Must must only contain numbers";
            }
        }

        public void ExposeGui(Handler handler)
        {
            handler.setNameSize(15);
            // The IP check also reads the stored Port field, while the port line below has its own
            // range check.
            handler.String("IP address", ref IP, validationFunction: IsEndPointValid);
            handler.String(XmlPort, ref Port, validationFunction: IsPortValid);
        }

        public XElement Serialize()
        {
            return new XElement(XmlTCPHeader,
                    new XElement(XmlIP, IP),
                    new XElement(XmlPort, Port)
                    );
        }

        public void Deserialize(XElement settingsRoot)
        {
            // Throws if the TCP element or its IP or Port child is missing.
            XElement TCPSettings = settingsRoot.Element(XmlTCPHeader);

            IP = TCPSettings.Element(XmlIP).Value;
            Port = TCPSettings.Element(XmlPort).Value;
        }

        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            // Entries added between this call and the restore below are tied to this object.
            DynamicClientObject.SetClientObject(dgc, this);

            dgc.addCategory("TCP settings");
            // XmlIP and XmlPort sit where the serial grid passes its getter names, so they must
            // keep matching the IP and Port field names.
            dgc.addString("IP address", XmlIP, "IP address of the AIS device").setReadOnly(true);
            dgc.addString(XmlPort, XmlPort, "Port of the AIS device").setReadOnly(true);

            DynamicClientObject.RestoreClientObject(dgc);
        }
    }
}
