/*
 * Simulates an AIS transceiver by registering with PerioAISSimulator under its Id and group, then
 * handling the simulator's ASCII lines in DataReceived. Each line is split on commas and
 * dispatched on its first field: AIS lines become type 21 reports for aisManager, PosFix sets the
 * position fix, and Connected updates the simulator port and, on false, requests a reconnect and
 * clears the fix. AddBuoy and DeleteBuoy change the local buoy-to-MMSI map only after the matching
 * simulator call succeeds. GetBuoyIds, HasBuoyId, InternalBuoyCount and the grid all read that
 * same map.
 */
using Alvetro.Utils.AIS;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Simulator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NaviModel.Perio.Radio_Information.Simulator
{
    /// <summary>
    /// Simulated transceiver that also keeps its own buoy list, mirrored in the simulator.
    /// </summary>
    class SimulatorAISTransceiver : AISTransceiver
    {
        /// <summary>
        /// Reads the local mapping rather than querying the simulator.
        /// </summary>
        public override int InternalBuoyCount => buoyIdToMMSIMapping.Count;

        public SimulatorAISTransceiver(Guid groupId, PerioManager perioManager, RadioSettings settings, AISManager aisManager) : base(groupId, perioManager, settings, aisManager)
        {
            // Starts without a fix; only a later PosFix line sets it to Received.
            PositionFixState = PositionFixState.NotReceived;
            PerioAISSimulator.Register(Id, groupId, Settings.Name, DataReceived);
        }

        public override void Close()
        {
            base.Close();
            // Unregisters only after the base close has run, using the same Id it registered
            // under.
            PerioAISSimulator.Unregister(Id);
        }

        /// <summary>
        /// Maps buoy to MMSI only after the simulator accepts it; int.Parse throws if the MMSI is
        /// not a number.
        /// </summary>
        public override ActionResult AddBuoy(IBuoy buoy)
        {
            // Dictionary.Add throws if buoy.Id is already mapped.
            if (PerioAISSimulator.AddBuoy(this.Id, buoy))
                buoyIdToMMSIMapping.Add(buoy.Id, int.Parse(buoy.Settings.MMSI));
            else
                return ActionResult.Error;
            return ActionResult.Success;
        }

        /// <summary>
        /// Edits an AIS Buoy
        /// </summary>
        public override ActionResult EditBuoy(BuoySettings newSettings)
        {
            // The result comes only from the simulator call; the local mapping is left unchanged.
            if (PerioAISSimulator.EditBuoy(Id, newSettings))
                return ActionResult.Success;
            return ActionResult.Error;
        }

        /// <summary>
        /// Deletes an AIS Buoy
        /// </summary>
        public override ActionResult DeleteBuoy(Guid buoyId)
        {
            // Mapping entry is removed only when the simulator confirms the delete.
            if (PerioAISSimulator.DeleteBuoy(Id, buoyId))
                buoyIdToMMSIMapping.Remove(buoyId);
            else
                return ActionResult.Error;
            return ActionResult.Success;
        }

        public override void DataReceived(BaseConnectionEvent connectionEvent)
        {
            if (connectionEvent is RadioDataEvent dataEvent)
            {
                string datastring = Encoding.ASCII.GetString(dataEvent.Data);
                string[] datarange = datastring.Split(',');
                // Dispatches on the first comma field and ignores unknown tags. A line with too
                // few fields throws IndexOutOfRangeException when a field is read. For example,
                // "AIS,244123456,Buoy A,52.37,4.89" gives MMSI 244123456, name "Buoy A", latitude
                // 52.37 and longitude 4.89.
                switch (datarange[0])
                {
                    case "$AIS":
                    case "AIS":

                        // Reports are dropped, not queued, while the device is not operational.
                        if (!IsOperational())
                            break;

                        // Uses invariant culture so a decimal point parses the same way on every
                        // locale.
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
                        // Stamped with the local time of parsing, not with any time carried in the
                        // line.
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
                        // The cast on the next line requires the port to be a PerioSimulatorPort,
                        // and the port state is set before any reconnect request.
                        bool connected = bool.Parse(datarange[1]);
                        ((PerioSimulatorPort)port).SetConnectionState(connected);
                        if (!connected)
                        {
                            PerioAISSimulator.Reconnect(this.Id);
                            PositionFixState = PositionFixState.NotReceived;
                        }
                        break;
                }
            }
        }

        public override List<Guid> GetBuoyIds()
        {
            // Returns a new list, so callers can change it without touching the mapping.
            return buoyIdToMMSIMapping.Keys.ToList();
        }

        public override bool HasBuoyId(Guid buoyId)
        {
            return buoyIdToMMSIMapping.ContainsKey(buoyId);
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            DynamicClientObject.SetClientObject(dgc, this);
            // Nothing is added to the grid when no buoys are held, but the client object must
            // still be restored.
            List<Guid> buoyIDs = buoyIdToMMSIMapping.Keys.ToList();
            if (!buoyIDs.Any())
            {
                DynamicClientObject.RestoreClientObject(dgc);
                return;
            }

            dgc.addCategory("AtoNs");
            // Buoy names come from perioManager by group and Id, so only buoys it still returns
            // are listed.
            foreach (IBuoy buoy in perioManager.GetBuoysWithId(groupId, buoyIDs))
            {
                dgc.addStringReadOnly("AtoN name", buoy.GetName());
            }

            DynamicClientObject.RestoreClientObject(dgc);
        }

        /// <summary>
        /// Unregisters under the old Id before loading, then registers with the loaded radioId so
        /// simulator messages reach the restored device.
        /// </summary>
        public override void Deserialize(Guid radioId, System.Xml.Linq.XElement radioRoot)
        {
            PerioAISSimulator.Unregister(Id);
            base.Deserialize(radioId, radioRoot);
            PerioAISSimulator.Register(radioId, groupId, Settings.Name, DataReceived);
        }

        public override Dictionary<string, Action> GetActions()
        {
            // The lambda reads Id when the action runs, not when this dictionary is built.
            return new Dictionary<string, Action>()
            {
                { "Force disconnect", () => PerioAISSimulator.ForceDisconnect(Id) }
            };
        }
    }
}
