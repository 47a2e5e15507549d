/*
 * Simulated AIS receiver that registers with PerioAISSimulator when constructed, giving
 * DataReceived as the callback. Each RadioDataEvent is read as an ASCII comma-separated sentence
 * whose first field, with or without a leading '$', selects the action. AIS builds an
 * aid-to-navigation AISReport and passes it to the AIS manager. PosFix marks the position fix as
 * received. Connected sets the simulator port's state, and on false asks the simulator to
 * reconnect and clears the fix. Other first fields and other event types are ignored.
 */
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Simulator;
using System;
using System.Collections.Generic;
using System.Text;
using Alvetro.Utils.AIS;
using System.Globalization;

namespace NaviModel.Perio.Radio_Information.Simulator
{
    class SimulatorAISReceiver : AISReceiver
    {
        public SimulatorAISReceiver(Guid groupId, RadioSettings settings, AISManager aisManager) : base(settings, aisManager)
        {
            PerioAISSimulator.Register(Id, groupId, Settings.Name, DataReceived);
        }

        public override void DataReceived(BaseConnectionEvent connectionEvent)
        {
            if (connectionEvent is RadioDataEvent dataEvent)
            {
                string datastring = Encoding.ASCII.GetString(dataEvent.Data);
                // For example "AIS,123456789,Buoy A,59.91,10.75" gives the MMSI 123456789, the
                // name "Buoy A", latitude 59.91 and longitude 10.75.
                string[] datarange = datastring.Split(',');
                switch (datarange[0])
                {
                    case "$AIS":
                    case "AIS":
                        // InvariantCulture makes the dot the decimal separator on any machine
                        // locale; missing fields throw IndexOutOfRangeException and malformed
                        // numbers throw FormatException.
                        int mmsi = int.Parse(datarange[1], CultureInfo.InvariantCulture);
                        string buoyName = datarange[2];
                        double lat = double.Parse(datarange[3], CultureInfo.InvariantCulture);
                        double lon = double.Parse(datarange[4], CultureInfo.InvariantCulture);

                        AISReport report = new AISReport(21, 0, mmsi, new Dictionary<AISParameter, object>
                        {
                            { AISParameter.NameOfAtoN, buoyName },
                            { AISParameter.Latitude, lat },
                            { AISParameter.Longitude, lon }
                        });
                        // The receive time is the local clock at parsing, not a time carried in
                        // the sentence.
                        report.TimeOfReportReceived = DateTime.Now;

                        PerioLogger.Log($"Simulator-{Settings.Name}", $"Simulated AIS signal received for: {buoyName}");

                        aisManager.ReportReceived(report);
                        break;
                    case "$PosFix":
                    case "PosFix":
                        PositionFixState = PositionFixState.Received;
                        break;
                    case "$Connected":
                    case "Connected":
                        // bool.Parse accepts "True" or "false" in any case and throws
                        // FormatException on other text.
                        bool isConnected = bool.Parse(datarange[1]);
                        ((PerioSimulatorPort)port).SetConnectionState(isConnected);
                        if (!isConnected)
                        {
                            // The reconnect request is made only after the port has been marked
                            // disconnected.
                            PerioAISSimulator.Reconnect(this.Id);
                            PositionFixState = PositionFixState.NotReceived;
                        }
                        break;
                }
            }
        }

        public override Dictionary<string, Action> GetActions()
        {
            // The single action lets the user make the simulator drop this receiver, which is
            // identified by its Id.
            return new Dictionary<string, Action>()
            {
                { "Force disconnect", () => PerioAISSimulator.ForceDisconnect(Id) }
            };
        }
    }
}
