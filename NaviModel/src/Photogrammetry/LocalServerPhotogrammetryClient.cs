/*
 * Polls a SLAM server on the local machine and pushes what it returns into status monitors. The
 * caller's cancellation token is the on/off switch: each poll first checks it, and once it is
 * cancelled the poll only reports a stopped process and does not contact the server. A poll loads
 * a map update, then fetches the latest camera frame and shows it. A shared isConnected flag links
 * successive polls, so a lost connection is reported once per outage. Pause, record and stop
 * requests go straight to the client.
 */
namespace NaviModel.Photogrammetry
{
    using Alvetro;
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using NaviModel.Photogrammetry.Logging;
    using NaviModelSLAMrpc;
    using PhotogrammetryUtils;
    using SLAMBridge;
    using System;
    using System.Drawing;
    using System.Threading;

    internal class LocalServerPhotogrammetryClient : PhotogrammetryProcess
    {
        /// <summary>
        /// Owned by the caller; StopAll cancels it, and every later poll then takes the stopped
        /// branch.
        /// </summary>
        private readonly CancellationTokenSource cancelTokenSource;
        private readonly SLAMClient slamClient;
        
        /// <summary>
        /// Starts true, so the very first failure is already reported.
        /// </summary>
        private bool isConnected = true;

        public LocalServerPhotogrammetryClient(int port, CancellationTokenSource cancelTokenSource)
        {
            // Always targets the local host; only the port is configurable.
            slamClient = new SLAMClient("localhost", port);           
            this.cancelTokenSource = cancelTokenSource;
        }

        public void GetProcessStatus(PhotogrammetryStatusMonitor monitor)
        {
            if (this.cancelTokenSource.IsCancellationRequested)
            {
                monitor.SetIsRunning(false);
                monitor.SetStatus("Process stopped");
                return;
            }

            // Set before the server is contacted, so a failing poll still leaves the monitor
            // marked as running.
            monitor.SetIsRunning(true);
            try
            {
                // A failed poll is reported only once. isConnected stays false until a later poll
                // succeeds, which stops a flood of status and log messages.
                slamClient.LoadMapUpdate(monitor, monitor, null, monitor);
                // An empty stream means there is no new camera frame, and the current image is
                // kept.
                using (var ms = SLAMClient.Convert(slamClient.GetImageData()))
                {
                    if (ms.Length > 0)
                    {
                        // The `as` cast gives null when the decoded image is not a Bitmap, and
                        // that null is passed on to the monitor.
                        var imgLiveCam = Image.FromStream(ms) as Bitmap;
                        monitor.SetImage(imgLiveCam);
                    }
                }
                monitor.SetStatus("Running");
                isConnected = true;
            }
            catch(Exception e)
            {
                if (isConnected)
                {
                    monitor.SetStatus("Lost connection with the server: Re-establishing");
                    GlobalSingleton.LogMessage(e.ToString());
                    isConnected = false;
                }  
            }
            

        }

        public void Pause(bool pause)
        {
            slamClient?.Pause(pause);
        }

        public void Record(bool record)
        {
            slamClient?.Record(record);
        }

        public SLAMClient.CombinedUpdateResult GetCombinedProcessStatus(
            PhotogrammetryStatusMonitor liveMonitor,
            PhotogrammetryStatusMonitor lcMonitor)
        {
            if (this.cancelTokenSource.IsCancellationRequested)
            {
                liveMonitor.SetIsRunning(false);
                liveMonitor.SetStatus("Process stopped");
                return SLAMClient.CombinedUpdateResult.NoData;
            }

            // Stays NoData when a failure is swallowed, so callers get NoData rather than an
            // exception on repeated failures.
            var result = SLAMClient.CombinedUpdateResult.NoData;

            liveMonitor.SetIsRunning(true);
            try
            {
                // The live monitor fills the earlier callback slots and the loop-closing monitor
                // the last three, so each monitor only receives its own kind of update.
                result = slamClient.LoadCombinedMapUpdate(liveMonitor, liveMonitor, liveMonitor, null, liveMonitor, lcMonitor, lcMonitor, lcMonitor);
                using (var ms = SLAMClient.Convert(slamClient.GetImageData()))
                {
                    if (ms.Length > 0)
                    {
                        var imgLiveCam = Image.FromStream(ms) as Bitmap;
                        liveMonitor.SetImage(imgLiveCam);
                    }
                }

                liveMonitor.SetStatus("Running");
                isConnected = true;
            }
            catch (Exception e)
            {
                // Only the first failure after a working state is logged and rethrown. Later
                // failures are swallowed until the connection returns.
                if (isConnected)
                {                  
                    liveMonitor.SetStatus("Lost connection with the server: Re-establishing");
                    VSLAMExceptionLogger.Log(e.ToString());
                    GlobalSingleton.LogMessage(e.ToString());
                    isConnected = false;
                    throw e;
                }
            }
            return result;
        }

        public void Serialize(ESerializer ser)
        {
          
        }

        public void Start(progressCallback cb)
        {
        }

        public void StopAll()
        {
            slamClient.Stop();
            // Stops the server before cancelling, so later status polls report that the process
            // has stopped.
            cancelTokenSource.Cancel();
        }

        /// <summary>
        /// Unlike StopAll, this leaves the token uncancelled, so status polls keep contacting the
        /// server.
        /// </summary>
        public void StopSfMAndProceed()
        {
            slamClient.Stop();
        }
    }
}
