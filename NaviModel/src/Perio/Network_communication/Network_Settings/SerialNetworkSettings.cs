/*
 * Holds the serial port parameters and moves them between public fields, combo box indexes edited
 * through a Handler, and an XML element. ExposeGui first points each index at the entry that
 * matches the current field, lets the handler change the index, and writes the chosen entry back
 * into the field. Serialize and Deserialize work only on the fields, and the read-only dynamic
 * grid shows them through string properties named by strings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Xml.Linq;

using static SelroNor.AutoControl;
using NaviModel.Perio.Logging;

namespace NaviModel.Perio.Network_communication.Network_Settings
{
    internal class SerialNetworkSettings : INetworkSettings
    {
        /// <summary>
        /// Gives the combo index order for stop bits. System.IO.Ports.StopBits numbers its members
        /// None, One, Two, OnePointFive, so casting the index directly would turn "1.5" into Two.
        /// </summary>
        private enum StopBitsMap
        {
            None = 0,
            One = 1,
            OneAndAHalf = 2,
            Two = 3
        }

        /// <summary>
        /// Port is null on a plain new instance until ExposeGui, Deserialize or GetDefaultSettings
        /// sets it.
        /// </summary>
        public string Port;
        public int BaudRate = 38400;
        public int DataBits = 8;
        /// <summary>
        /// On a plain new instance StopBits is None, so ExposeGui selects the "None" entry rather
        /// than the index default of 1.
        /// </summary>
        public StopBits StopBits;
        public Parity Parity;

        private const string XmlSerialHeader = "Serial";
        private const string XmlPort = "Port";
        private const string XmlBaudRate = "Baud_Rate";
        private const string XmlDataBits = "Data_Bits";
        private const string XmlStopBits = "Stop_Bits";
        private const string XmlParity = "Parity";

        private const int DefaultBaudRate = 38400;
        private const int DefaultDataBits = 8;

        /// <summary>
        /// Port names are read once in the constructor, so ports attached later appear only in a
        /// new instance.
        /// </summary>
        private readonly List<string> availablePorts;

        private readonly List<string> baudRateChoises = new List<string>()
        {
            "110",
            "300",
            "600",
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "57600",
            "115200",
            "128000",
            "256000"
        };

        private readonly List<string> dataBitsChoises = new List<string>()
        {
            "8",
            "7",
            "6",
            "5"
        };

        private readonly List<string> stopBitsChoises = new List<string>()
        {
            "None",
            "1",
            "1.5",
            "2"
        };

        /// <summary>
        /// These entries are listed in the same order as System.IO.Ports.Parity (None 0 through
        /// Space 4), which lets ExposeParity cast the index directly.
        /// </summary>
        private readonly List<string> parityChoises = new List<string>()
        {
            "None",
            "Odd",
            "Even",
            "Mark",
            "Space"
        };
        /// <summary>
        /// Index 9 selects "38400", which matches the starting value of the BaudRate field.
        /// </summary>
        private int baudRateIndex = 9;
        /// <summary>
        /// Index 0 selects "8" data bits, "None" parity and the first listed port.
        /// </summary>
        private int dataBitsIndex;
        private int stopBitsIndex = 1;
        private int parityIndex;
        private int portIndex;

        public SerialNetworkSettings()
        {
            // With no ports found, a placeholder entry keeps the list non-empty, so
            // availablePorts[portIndex] in ExposePort still has an item to return.
            availablePorts = SerialPort.GetPortNames().ToList();

            if (availablePorts.Count() == 0)
            {
                availablePorts = new List<string>() { "No ports available" };
            }
        }

        /// <summary>
        /// Reads the port names again, separately from the constructor's list, and takes the first
        /// one or the same placeholder text. The combo indexes keep their defaults until the next
        /// ExposeGui realigns them.
        /// </summary>
        public static SerialNetworkSettings GetDefaultSettings()
        {
            var ports = SerialPort.GetPortNames();

            return new SerialNetworkSettings()
            {
                Port = ports.Count() == 0 ? "No ports available" : ports[0],
                BaudRate = DefaultBaudRate,
                DataBits = DefaultDataBits, 
                StopBits = StopBits.One,
                Parity = Parity.None
            };
        }

        private void ExposeBaudRate(Handler handler)
        {
            handler.Combo("Baud rate", ref baudRateIndex, baudRateChoises);

            BaudRate = int.Parse(baudRateChoises[baudRateIndex]);
        }

        private void ExposePort(Handler handler)
        {
            handler.Combo(XmlPort, ref portIndex, availablePorts);

            Port = availablePorts[portIndex];
        }

        private void ExposeDataBits(Handler handler)
        {
            handler.Combo("Data bits", ref dataBitsIndex, dataBitsChoises);

            DataBits = int.Parse(dataBitsChoises[dataBitsIndex]);
        }

        private void ExposeStopBits(Handler handler)
        {
            handler.Combo("Stop bits", ref stopBitsIndex, stopBitsChoises);

            StopBits = GetStopBitsFromIndex(in stopBitsIndex); 
        }

        private StopBits GetStopBitsFromIndex(in int stopBitsIndex)
        {
            switch ((StopBitsMap)stopBitsIndex)
            {
                case StopBitsMap.None:        return StopBits.None;
                case StopBitsMap.One:         return StopBits.One;
                case StopBitsMap.OneAndAHalf: return StopBits.OnePointFive;
                case StopBitsMap.Two:         return StopBits.Two;
                default:                      return StopBits.One;
            }
        }

        private void ExposeParity(Handler handler)
        {
            handler.Combo(XmlParity, ref parityIndex, parityChoises);

            Parity = (Parity)parityIndex;
        }

        public void ExposeGui(Handler handler)
        {
            handler.setNameSize(15);

            // The combo box indexes are first taken from the current field values, then each
            // Expose call writes the public field from its combo box.
            portIndex = IndexOrCurrent(availablePorts, Port, portIndex);
            // A value missing from its list keeps the previous index, and the matching Expose call
            // below then overwrites the field with that entry. For example, a deserialized
            // BaudRate of 1000 with index 9 becomes 38400, and a port that is no longer present
            // becomes the entry at portIndex.
            baudRateIndex = IndexOrCurrent(baudRateChoises, BaudRate.ToString(), baudRateIndex);
            dataBitsIndex = IndexOrCurrent(dataBitsChoises, DataBits.ToString(), dataBitsIndex);
            // StopBitsAsString supplies the combo text, because StopBits.ToString() gives names
            // such as "One" that are not in the list.
            stopBitsIndex = IndexOrCurrent(stopBitsChoises, StopBitsAsString, stopBitsIndex);
            parityIndex = IndexOrCurrent(parityChoises, Parity.ToString(), parityIndex);

            ExposePort(handler);
            ExposeBaudRate(handler);
            ExposeDataBits(handler);
            ExposeStopBits(handler);
            ExposeParity(handler);
        }

        /// <summary>
        /// Returns the position of value in choices, or current when value is absent, including
        /// when it is null.
        /// </summary>
        private static int IndexOrCurrent(List<string> choices, string value, int current)
        {
            int index = choices.IndexOf(value);
            return index >= 0 ? index : current;
        }

        public XElement Serialize()
        {
            // Enum fields are written by name, such as "One" or "None", which Enum.Parse in
            // Deserialize reads back.
            return new XElement(XmlSerialHeader,
                    new XElement(XmlPort, Port),
                    new XElement(XmlBaudRate, BaudRate),
                    new XElement(XmlDataBits, DataBits),
                    new XElement(XmlStopBits, StopBits),
                    new XElement(XmlParity, Parity)
                    );
        }

        public void Deserialize(XElement settingsRoot)
        {
            // Expects a Serial child element; any missing element makes .Value throw
            // NullReferenceException, and malformed numbers or enum names throw from Parse. The
            // port name is kept as stored without being checked against available ports.
            var serialSettings = settingsRoot.Element(XmlSerialHeader);
 
            Port = serialSettings.Element(XmlPort).Value;
            BaudRate = int.Parse(serialSettings.Element(XmlBaudRate).Value);
            DataBits = int.Parse(serialSettings.Element(XmlDataBits).Value);
            StopBits = (StopBits)Enum.Parse(typeof(StopBits), serialSettings.Element(XmlStopBits).Value);
            Parity = (Parity)Enum.Parse(typeof(Parity), serialSettings.Element(XmlParity).Value);
        }

        private string StopBitsAsString
        {
            get
            {
                switch (StopBits)
                {
                    case StopBits.None:          return "None";
                    case StopBits.One:           return "1";
                    case StopBits.OnePointFive:  return "1.5";
                    case StopBits.Two:           return "2";
                    default:                    return "None";
                }
            }
        }

        /// <summary>
        /// These private properties are named by the strings passed to addString in GetDynamicGrid,
        /// so renaming one breaks its grid row.
        /// </summary>
        private string BaudRateAsString => BaudRate.ToString();

        private string DataBitsAsString => DataBits.ToString();

        private string ParityAsString => Parity.ToString();

        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            // Rows are added between SetClientObject and RestoreClientObject. Each addString call
            // takes a label, a member name on this object and a description, and every row is set
            // read-only.
            DynamicClientObject.SetClientObject(dgc, this);

            dgc.addCategory("Serial settings");
            dgc.addString(XmlPort, XmlPort, "Serial port occupied by the AIS device").setReadOnly(true);
            dgc.addString("Baud rate", "BaudRateAsString", "Baud rate of the serial connection").setReadOnly(true);
            dgc.addString("Data bits", "DataBitsAsString", "Data bits of the serial connection").setReadOnly(true);
            dgc.addString("Stop bits", "StopBitsAsString", "Stop bits of the serial connection").setReadOnly(true);
            dgc.addString(XmlParity, "ParityAsString", "Parity of the serial connection").setReadOnly(true);

            DynamicClientObject.RestoreClientObject(dgc);
        }
    }
}
