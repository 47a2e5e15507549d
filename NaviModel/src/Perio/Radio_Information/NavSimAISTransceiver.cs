/*
 * Bridges a NavSim AIS radio connection to the rest of Perio. Incoming bytes are decoded as ASCII:
 * sentences containing "$VATON" go to a RadioHandler, and everything else is parsed as an AIS
 * report and forwarded to the AIS manager unless it comes from one of this radio's own buoys. Buoy
 * add, edit and delete calls are passed to the RadioHandler, and the buoy id to MMSI mapping
 * changes only when the handler reports success. Status sentences parsed by the handler come back
 * through StatusCallback, which compares the radio's active buoy count with the local count and
 * raises alerts and a flush request when they keep disagreeing. Serialization appends the
 * handler's buoy list to the base element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static Alvetro.Common.AlertCenter.AlertAbout;
using SelroNor;
using Alvetro.Utils.AIS;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.NavSim_Protocol.Response;
using NaviModel.Perio.UI_Objects;
using NaviModel.Perio.Logging;
using static Alvetro.Utils.AIS.AISReport;
using Alvetro.Utils;
using System.IO;

namespace NaviModel.Perio.Radio_Information
{
	class NavSimAISTransceiver : AISTransceiver
	{
        /// <summary>
        /// Wraps the re-entrant DataReceived call so it can be passed to Invoke.
        /// </summary>
        delegate void InvokeDataReceived();
        const string ClassName = "NavSimAISTransceiver";
        /// <summary>
        /// A mismatch must be seen on more than this many consecutive status sentences before an
        /// alert is raised: with 5, the seventh mismatch in a row alerts.
        /// </summary>
        const int MaxAllowedInconsistentBuoyCount = 5;
        
        /// <summary>
        /// Counts the buoys in the RadioHandler's local map, not what the radio reports;
        /// ExternalBuoyCount holds the radio's figure.
        /// </summary>
        public override int InternalBuoyCount => radioHandler.BuoyCount();

        readonly RadioHandler radioHandler;
        readonly AISHandler aisHandler;
        /// <summary>
        /// Counts consecutive status sentences whose counts differed; it is reset to 0 on a match
        /// or after an alert.
        /// </summary>
        int inconsistentBuoyCountCounter;
        /// <summary>
        /// Stays false after an alert until a status sentence shows matching counts, and while
        /// false every status sentence sets FlushRequired.
        /// </summary>
        bool doesBuoyCountMatch = true;

        public NavSimAISTransceiver(Guid groupId, PerioManager perioManager, RadioSettings settings, AISManager aisManager) : base(groupId, perioManager, settings, aisManager)
        {
            aisHandler = new AISHandler();
            // The handler calls StatusCallback for each status sentence it parses in
            // ResponseReceived.
            radioHandler = new RadioHandler(Settings, StatusCallback);
        }

        /// <summary>
        /// Reports whose MMSI belongs to a buoy added through this transceiver are dropped, so the
        /// radio's own broadcasts are not passed on as received traffic.
        /// </summary>
        bool ShouldDiscardReport(AISReport report)
        {
            return buoyIdToMMSIMapping.ContainsValue(report.MMSI);
        }

        void StatusCallback(NavSimStatusSentence status)
        {
            ExternalBuoyCount = status.NumberOfActiveBuoys;
            // Any status sentence, matching or not, marks the transceiver as flushable.
            IsFlushable = true;

            if (ExternalBuoyCount != InternalBuoyCount)
            {
                if (inconsistentBuoyCountCounter > MaxAllowedInconsistentBuoyCount)
                {
                    // Positive when Perio tracks more buoys than the radio: for example, internal
                    // 3 and external 5 gives -2, so the message says "less" and "2 buoys are".
                    int difference = InternalBuoyCount - ExternalBuoyCount;
                    string logMessage = $"{Settings.Name}: The amount of buoys I believe I have ({InternalBuoyCount}), is {(difference < 0 ? "less" : "more")} than what the physical radio believes it has ({status.NumberOfActiveBuoys}), this means {Math.Abs(difference)} {(Math.Abs(difference) == 1 ? "buoy is" : "buoys are")} in limbo. Perio is unable to detect which {(Math.Abs(difference) == 1 ? "buoy this is" : "buoys these are")}, and is therefore unable to resolve the issue";
                    if (difference < 0)
                    {
                        Alvetro.Common.AlertCenter.AlertAbout.Alert(AlertType.Error, Settings.Name + ": Buoy count differ", logMessage + ". This issue can happen if the TCP connection to the phyiscal radio is unstable as a buoy is removed or deactivated. To resolve this issue, terminal into the physical radio using a program like Putty (recommended by radio manufactures), and remove the limbo " + (Math.Abs(difference) == 1 ? "buoy" : "buoys") + ". You can find the buoys that I have on me by selecting me in the project tree. The " + (Math.Abs(difference) == 1 ? "buoy" : "buoys") + " that exist on the physical radio but not on me should be deleted from the physical radio.");
                    }
                    else
                    {
                        Alvetro.Common.AlertCenter.AlertAbout.Alert(AlertType.Error, Settings.Name + ": Buoy count differ", logMessage + ". This issue can happen if the TCP connection to the physical radio is unstable as a buoy is added or activated. To resolve this issue, terminal into the physical radio using a program like Putty (recommended by radio manufactures), to detect which " + (Math.Abs(difference) == 1 ? "buoy is" : "buoys are") + " not on the physical radio but " + (Math.Abs(difference) == 1 ? "is" : "are") + " in Perio. When detected, remove it from Perio and add it again.");
                    }
                    // After the reset, another alert needs another run of seven mismatches.
                    inconsistentBuoyCountCounter = 0;
                    doesBuoyCountMatch = false;
                    PerioLogger.Log("AISTransceiver-StatusCallback", logMessage);
                }
                else
                {
                    inconsistentBuoyCountCounter++;
                }
            }
            else
            {
                doesBuoyCountMatch = true;
                inconsistentBuoyCountCounter = 0;
            }

            if (!doesBuoyCountMatch)
            {
                FlushRequired = true;
                PerioLogger.Log("AISTransceiver-StatusCallback", "Flushing is required");
            }

            // Every status sentence updates the fix state and triggers Refresh, whatever the
            // counts.
            PositionFixState = status.GNSSPositionFixReceived ? PositionFixState.Received : PositionFixState.NotReceived;
            Refresh?.Invoke();
        }

        public override ActionResult AddBuoy(IBuoy buoy)
        {
            ActionResult result = radioHandler.AddBuoy(buoy, this);
            if (result == ActionResult.Success)
            {
                // int.Parse throws FormatException for an MMSI that is not a plain integer string.
                buoyIdToMMSIMapping.Add(buoy.Id, int.Parse(buoy.Settings.MMSI));
            }
            return result;
        }

        public override ActionResult EditBuoy(BuoySettings newSettings)
        {
            return radioHandler.EditBuoy(newSettings, this);
        }

        public override ActionResult DeleteBuoy(Guid buoyId)
        {
            PerioLogger.Log("AISTransceiver-DeleteBuoy", $"Deleting buoy: {buoyId}");
			// While disconnected, the handler only drops its local entry and sends nothing to the
			// radio.
			ActionResult result = radioHandler.DeleteBuoy(buoyId, ConnectionState == ConnectionState.Disconnected, this);
			if (result == ActionResult.Success)
			{
				buoyIdToMMSIMapping.Remove(buoyId);
			}
			return result;
		}

        public override List<Guid> GetBuoyIds()
        {
            return radioHandler.GetBuoyIds();
        }

        public override bool HasBuoyId(Guid buoyId)
        {
            return radioHandler.HasBuoyId(buoyId);
        }

        /// <summary>
        /// For every buoy id sends a remove command
        /// </summary>
        public override void Flush()
        {
            // Blocks while a remove is sent for every slot from 1 to 250.
            radioHandler.Flush(this);
            // The radio holds none of the buoys now: they are added (and mapped) again.
            buoyIdToMMSIMapping.Clear();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            DynamicClientObject.SetClientObject(dgc, this);

            var buoyIds = radioHandler.GetBuoyIds();
            // With no buoys, no AtoNs category is added.
            if (!buoyIds.Any()) return;

            dgc.addCategory("AtoNs");
            foreach (var buoy in perioManager.GetBuoysWithId(groupId, buoyIds))
            {
                dgc.addStringReadOnly("AtoN name", buoy.GetName());
            }

            DynamicClientObject.RestoreClientObject(dgc);
        }

        public override void DataReceived(BaseConnectionEvent connectionEvent)
        {
            // When GlobalSingleton.MF_InvokeRequired is true, the same event is handed to
            // GlobalSingleton.MF.Invoke, which runs DataReceived again, and this call returns.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.Invoke(new InvokeDataReceived(() => { DataReceived(connectionEvent); }));
                return;
            }

            // Any exception escaping the branches below is swallowed, so one bad event never
            // propagates to the connection code.
            try
            {
                if (connectionEvent is RadioDataEvent dataEvent)
                {
					string data = Encoding.ASCII.GetString(dataEvent.Data);
					// Responses and status sentences from the radio carry "$VATON" and must not
					// reach the AIS parser.
					if (data.Contains("$VATON"))
                    {
                        radioHandler.ResponseReceived(data);
                    }
                    else
                    {
                        try
                        {
                            AISReport report = aisHandler.Parse(data);
                            // Data the AIS parser cannot read is dropped, and it is written to the
                            // debug log only when full logging is on.
                            if (report == null)
                            {
                                // Failures writing the debug log are swallowed so they never stop
                                // report handling.
                                try
                                {
                                    if (PerioManager.DebugLoggingState == PerioManager.LoggingState.LoggingAll)
                                    {
                                        File.AppendAllText($@"{EUtil.GetProgramDataFolder()}\Logging\log.txt", $"[{DateTime.Now.ToLongTimeString()}] {Settings.Name} :: Package thrown away :: {data}");
                                    }
                                }
                                catch (Exception)
                                {

                                }
                                return;
                            }

                            if (ShouldDiscardReport(report))
                            {
                                return;
                            }

                            try
                            {
                                if (PerioManager.DebugLoggingState == PerioManager.LoggingState.LoggingAll)
                                {
                                    File.AppendAllText($@"{EUtil.GetProgramDataFolder()}\Logging\log.txt", $"[{DateTime.Now.ToLongTimeString()}] {Settings.Name} :: {report.MMSI} :: {data}");
                                }
                            }
                            catch (Exception)
                            {

                            }

                            // Only parsed reports from foreign MMSIs reach the AIS manager.
                            aisManager.ReportReceived(report);
                        }
                        catch (Exception e)
                        {
                            PerioLogger.Log($"[{ClassName}-DataReceived] Exception encountered: {e}");
                        }
                    }
                }
                else if (connectionEvent is ConnectionStatusEvent statusEvent)
                {
                    HandleConnectionStatusEvent(statusEvent);
                }
            }
            catch (Exception)
            {
            }
        }

        public override XElement Serialize()
        {
            var root = base.Serialize();
            // Adds a "Buoys" element whose children are "guid#slot" pairs; Deserialize reads it
            // back by that name.
            root.Add(radioHandler.Serialize());

            return root;
        }

        public override void Deserialize(Guid radioId, XElement radioRoot)
        {
            base.Deserialize(radioId, radioRoot);

            radioHandler.Deserialize(radioRoot.Element("Buoys"));
        }
    }
}
