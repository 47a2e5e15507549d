/*
 * Sends ROV attitude and position strings from ROVStatus as UDP text to the NaviScanIP endpoint. A
 * background worker does this roughly every 100 ms, and separate methods send logging start and
 * stop commands. Initialize must run first: Send is a silent no-op while no UDP object exists.
 * Start launches the send loop, Stop only requests cancellation, and Dispose closes the UDP
 * object. Serialize saves the address and ports.
 */
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Information;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net;
using System.Threading;

namespace NaviModel.ROV_Protocols
{
    internal class NPNSTransport : ESerializable, IDisposable
    {
        /// <summary>
        /// Target period of one send loop pass; the time spent sending is subtracted from it.
        /// </summary>
        private const int NP_NS_LOOP_SLEEP_MS = 100;

        public IPAddress NaviScanIP = IPAddress.Parse("127.0.0.1");
        public IPAddress NaviPacIP = IPAddress.Parse("127.0.0.1");

        /// <summary>
        /// All three ports default to 2350 until Serialize loads stored values.
        /// </summary>
        public int NaviScanLoggingPort = 2350;
        public int NaviScanAttitudePort = 2350;
        public int NaviScanPositionPort = 2350;

        private readonly ROVStatus status;
        private BackgroundWorker transportWorker;
        private UdpCommunication transport;

        public NPNSTransport(ROVStatus status)
        {
            this.status = status;
        }

        public void Initialize()
        {
            if (status == null)
            {
                GlobalSingleton.LogError("Failed to initialize NaviPac and NaviScan transport. ROV status is required to be initialized before NaviPac and NaviScan transport can be initialized.");
                return;
            }

            // Calling Initialize while a transport exists first asks the worker to stop, then
            // replaces the UDP object.
            if (transport != null)
                Stop();

            try
            {
                transport = new UdpCommunication();
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Failed to initialize NaviPac and NaviScan transport: " + e);
                return;
            }
            GlobalSingleton.LogMessage("NaviPac and NaviScan transport successfully initialized.");
        }

        public void StartNaviScanLogging()
        {
            Send(NaviScanIP, NaviScanLoggingPort, "$MOLOG,S\r\n");
        }
        public void StopNaviScanLogging()
        {
            Send(NaviScanIP, NaviScanLoggingPort, "$MOLOG,E\r\n");
        }

        /// <summary>
        /// Does nothing while a worker exists. Because the field is cleared only in
        /// RunWorkerCompleted, a Start right after Stop is ignored until the loop has actually
        /// ended.
        /// </summary>
        public void Start()
        {
            if (transportWorker != null)
                return;

            transportWorker = new BackgroundWorker();
            transportWorker.WorkerSupportsCancellation = true;
            transportWorker.DoWork += TransportWorker_DoWork;
            transportWorker.RunWorkerCompleted += TransportWorker_RunWorkerCompleted;
            transportWorker.RunWorkerAsync();
            GlobalSingleton.LogMessage("NaviPac and NaviScan transport thread started.");
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Cancellation is checked once per pass, so Stop takes effect after the current sends and
        /// sleep. Example: sends taking 30 ms give a 70 ms sleep, and 120 ms is clamped to 0.
        /// </summary>
        private void TransportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!transportWorker.CancellationPending)
            {
                var start = DateTime.Now;

                Send(NaviScanIP, NaviScanAttitudePort, status.GetNaviScanAttitudeString());
                Send(NaviScanIP, NaviScanPositionPort, status.GetNaviScanPositionString());

                var timeSinceSent = (int)Math.Round((DateTime.Now - start).TotalMilliseconds);
                var sleep = NP_NS_LOOP_SLEEP_MS - timeSinceSent;
                if (sleep < 0)
                    sleep = 0;
                Thread.Sleep(sleep);
            }
        }

        /// <summary>
        /// Builds a new endpoint for each message and drops the message when there is no transport.
        /// </summary>
        private void Send(IPAddress ipAddress, int port, string data)
        {
            IPEndPoint outEndPoint = new IPEndPoint(ipAddress, port);
            transport?.SendMessage(outEndPoint, data);
        }

        /// <summary>
        /// Unhooks and clears the worker so a later Start can create a fresh one.
        /// </summary>
        private void TransportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            transportWorker.DoWork -= TransportWorker_DoWork;
            transportWorker.RunWorkerCompleted -= TransportWorker_RunWorkerCompleted;
            transportWorker = null;            
            GlobalSingleton.LogMessage("NaviPac and NaviScan transport thread stopped.");
        }

        public void Stop()
        {
            transportWorker?.CancelAsync();
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Does not stop the worker; its later sends become no-ops because transport is null.
        /// </summary>
        public void Dispose()
        {
            if (transport == null)
                return;

            transport.Close();
            transport.Dispose();
            transport = null;
        }

        /// <summary>
        /// Persists the scan address and the attitude and position ports; the logging port and
        /// NaviPacIP are not written.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeIP(ref NaviScanIP, "NaviScanIP");
            ser.SerializeInt(ref NaviScanAttitudePort, "NaviScanAttitudePort", 8001);
            ser.SerializeInt(ref NaviScanPositionPort, "NaviScanPositionPort", 8002);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            // Not implemented
        }

        public string GetTypeName()
        {
            return "NPNSTransport";
        }
    }
}
