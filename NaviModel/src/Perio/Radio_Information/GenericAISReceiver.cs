/*
 * Turns raw bytes from a radio port into AIS reports and passes each one to the AISManager, after
 * moving the work onto the main form's thread. Data events are read as ASCII and parsed by
 * AISHandler. A null report is optionally logged as thrown away; a valid one is optionally logged
 * with its call sign and then distributed. Connection status events go to the Radio base handler
 * instead.
 */
using Alvetro.Utils;
using Alvetro.Utils.AIS;
using System;
using System.IO;
using System.Text;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Connection_Events;

namespace NaviModel.Perio.Radio_Information
{
    internal class GenericAISReceiver : AISReceiver
    {
        private const string ClassName = "GenericAISReceiver";
        private readonly AISHandler aisHandler;

        public GenericAISReceiver(RadioSettings settings, AISManager aisManager) : base(settings, aisManager)
        {
            aisHandler = new AISHandler();
        }

        public override void DataReceived(BaseConnectionEvent connectionEvent)
        {
            // Off the UI thread the method reruns itself through a blocking Invoke and returns, so
            // the code below runs only where MF_InvokeRequired is false.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.Invoke(new InvokeDataReceived(delegate
                {
                    DataReceived(connectionEvent);
                }));
                return;
            }

            if (connectionEvent is RadioDataEvent data)
            {
                string message = Encoding.ASCII.GetString(data.Data);

                try
                {
                    // Note: The invokerequired step seems very slow if the report should be thrown away anyway.
                    AISReport report = aisHandler.Parse(message);
                    // AISHandler returns null for !AIVDO and !ANVDO sentences, for any other
                    // unrecognised header, and when AISParser gives no report.
                    if (report == null)
                    {
                        try
                        {
                            // Logging errors are swallowed so that a file problem cannot stop the
                            // data path; either way the discarded message ends here.
                            if (PerioManager.DebugLoggingState == PerioManager.LoggingState.LoggingAll)
                            {
                                string folderPath = EUtil.GetProgramDataFolder() + "\\Logging";

                                if (!Directory.Exists(folderPath))
                                {
                                    Directory.CreateDirectory(folderPath);
                                }

                                File.AppendAllText($"{folderPath}\\log.txt", $"[{DateTime.Now.ToLongTimeString()}] {Settings.Name} :: Package thrown away :: {message}\r\n");
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        return;
                    }
                    try
                    {
                        if (PerioManager.DebugLoggingState == PerioManager.LoggingState.LoggingAll)
                        {
                            string folderPath = EUtil.GetProgramDataFolder() + "\\Logging";

                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);
                            }

                            // The call sign is used when the report carries one; otherwise the
                            // MMSI number is written in its place.
                            string callsign = (report.Parameters.ContainsKey(AISParameter.CallSign)) ? (string) report.Parameters[AISParameter.CallSign] : report.MMSI.ToString();
                            File.AppendAllText($"{folderPath}\\log.txt", $"[{DateTime.Now.ToLongTimeString()}] {Settings.Name} :: {callsign} :: {message}\r\n");
                        }
                    }
                    catch (Exception)
                    {
                        
                    }

                    // Distribute report to all neighbours
                    aisManager.ReportReceived(report);
                }
                catch (Exception ex)
                {
                    // Any exception from parsing or distribution is logged here rather than raised
                    // into the port's event.
                    PerioLogger.Log($"[{ClassName}-DataReceived] Exception encountered: {ex}");
                }
            }
            else if (connectionEvent is ConnectionStatusEvent status)
            {
                HandleConnectionStatusEvent(status);
            }
        }

        private delegate void InvokeDataReceived();
    }
}
