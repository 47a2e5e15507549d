/*
 * Holds one radio's name, type and protocol, plus the network settings for that protocol, and
 * moves them between the GUI, the dynamic grid and XML. The constructor creates one settings
 * instance per protocol in supportedSettings, and choosing a protocol selects the matching
 * instance, so values edited under one protocol survive a switch away and back. ExposeGui casts
 * combo indices directly to enums, so the i-th entry of typeChoises and protocolChoises stands for
 * enum value i. Serialize writes the active settings, and Deserialize reads them back into the
 * shared instance for that protocol.
 */
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Perio.Network_communication.Network_Settings;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NaviModel.Perio.Radio_Information
{
    internal class RadioSettings
    {
        private const string XmlProtocolType = "ProtocolType";
        private const string XmlSettingsHeader = "Settings";
        private const string XmlRadioType = "RadioType";
        private const string XmlName = "Name";

        public string Name;
        //Port basic settings
        private readonly Dictionary<RadioProtocolType, INetworkSettings> supportedSettings;

        public INetworkSettings NetworkSettings;
        public RadioProtocolType ProtocolType;
        public RadioType RadioType;
        private readonly List<string> protocolChoises;
        private readonly List<string> typeChoises = new List<string>
        {
            RadioType.Transceiver.FriendlyName(),
            RadioType.Receiver.FriendlyName()
        };

        private int protocolIndex;
        private int typeIndex;

        public RadioSettings(PerioManager manager)
        {
            supportedSettings = new Dictionary<RadioProtocolType, INetworkSettings>
            {
                {RadioProtocolType.TCP, TCPNetworkSettings.GetDefaultSettings(manager)},
                {RadioProtocolType.Serial, SerialNetworkSettings.GetDefaultSettings()},
                {RadioProtocolType.Simulator, Network_communication.Network_Settings.Simulator.SimulatorNetworkSettings.GetDefaultSettings()}
            };

            protocolChoises = new List<string>
            {
                RadioProtocolType.TCP.FriendlyName(),
                RadioProtocolType.Serial.FriendlyName()
            };

            // The Simulator option is added third and only in simulation mode, so outside that
            // mode index 2 cannot be chosen in the combo, even though supportedSettings still has
            // a Simulator entry.
            if (UI_Objects.UIPerio.InSimulationMode) protocolChoises.Add(RadioProtocolType.Simulator.FriendlyName());


            // Starts as the TCP instance in supportedSettings, so switching protocol and back
            // returns this object.
            NetworkSettings = supportedSettings[RadioProtocolType.TCP];
        }

        /// <summary>
        /// The object initializer runs after the constructor, so ProtocolType TCP agrees with the
        /// TCP settings the constructor already selected.
        /// </summary>
        public static RadioSettings GetDefaultSettings(PerioManager manager)
        {
            return new RadioSettings(manager)
            {
                Name = "AIS Device",
                RadioType = RadioType.Transceiver,
                ProtocolType = RadioProtocolType.TCP
            };
        }

        public void ExposeGui(Handler handler)
        {
            handler.String(XmlName, ref Name);

            handler.Combo("Type", ref typeIndex, typeChoises);
            // The handler writes the chosen index back through ref, and the index is cast straight
            // to RadioType.
            RadioType = (RadioType)typeIndex;

            //Port settings:
            handler.Combo("Protocol", ref protocolIndex, protocolChoises, true);
            ProtocolType = (RadioProtocolType)protocolIndex;
            // This runs on every ExposeGui call; because each GetXSettings method keeps the
            // current object when it already has the right type, edits stay on the same instance
            // while the protocol is unchanged.
            NetworkSettings = GetNetworkSettingsFromProtocol(ProtocolType);

            handler.Label(" ");
            handler.LabelHeader(ProtocolType.FriendlyName() + " settings");
            handler.Label(" ");
            NetworkSettings?.ExposeGui(handler);
        }

        private string RadioTypeAsString => RadioType.FriendlyName();
        private string ProtocolTypeAsString => ProtocolType.FriendlyName();

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The strings passed below match the private properties RadioTypeAsString and
            // ProtocolTypeAsString; the client object is restored before NetworkSettings adds its
            // own rows.
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addString("AIS device type", "RadioTypeAsString", "Type of the AIS device");
            dgc.addString("Protocol type", "ProtocolTypeAsString", "Type of the protocol");
            DynamicClientObject.RestoreClientObject(dgc);

            NetworkSettings.GetDynamicGrid(dgc);
        }

        private INetworkSettings GetNetworkSettingsFromProtocol(in RadioProtocolType protocol)
        {
            // Any protocol value outside the three cases falls back to TCP settings.
            return protocol switch
            {
                RadioProtocolType.TCP => GetTCPSettings(protocol),
                RadioProtocolType.Serial => GetSerialSettings(protocol),
                RadioProtocolType.Simulator => GetSimulatorSettings(protocol),
                _ => GetTCPSettings(protocol)
            };
        }

        private INetworkSettings GetTCPSettings(in RadioProtocolType protocol)
        {
            // Returns the current object when it is already TCP; otherwise returns the TCP
            // instance held in supportedSettings, so earlier TCP edits come back.
            if (NetworkSettings is TCPNetworkSettings) return NetworkSettings;

            return supportedSettings[protocol];
        }

        private INetworkSettings GetSerialSettings(in RadioProtocolType protocol)
        {
            if (NetworkSettings is SerialNetworkSettings) return NetworkSettings;

            return supportedSettings[protocol];
        }

        private INetworkSettings GetSimulatorSettings(in RadioProtocolType protocol)
        {
            if (NetworkSettings is Network_communication.Network_Settings.Simulator.SimulatorNetworkSettings) return NetworkSettings;

            return supportedSettings[protocol];
        }

        public XElement Serialize()
        {
            // Enum values are written by name, which is the form Enum.Parse reads back in
            // Deserialize.
            return new XElement(XmlSettingsHeader,
                                            new XElement(XmlName, Name),
                                            new XElement(XmlRadioType, RadioType),

                                            new XElement(XmlProtocolType, ProtocolType),
                                            NetworkSettings.Serialize());
        }

        public void Deserialize(XElement settingsRoot)
        {
            // A missing element makes .Value throw NullReferenceException, and a name that is not
            // an enum member makes Enum.Parse throw ArgumentException.
            Name = settingsRoot.Element(XmlName).Value;
            RadioType = (RadioType)Enum.Parse(typeof(RadioType), settingsRoot.Element(XmlRadioType).Value);
            ProtocolType = (RadioProtocolType)Enum.Parse(typeof(RadioProtocolType), settingsRoot.Element(XmlProtocolType).Value);
            // Setting the combo indices keeps the next ExposeGui call from overwriting the loaded
            // type and protocol with stale selections.
            typeIndex = (int)RadioType;
            protocolIndex = (int)ProtocolType;
            // Loading into the dictionary's instance rather than a new object means that switching
            // protocol later and then back returns these loaded values.
            NetworkSettings = supportedSettings[ProtocolType];
            NetworkSettings.Deserialize(settingsRoot);
        }
    }
}
