/*
 * Placeholder SFM and dense processes returned when a project is loaded. Each holds only a
 * provider name and a process id. Every status poll reinstalls that provider, asks it for the
 * process by id, and hands the running process to the context. After a stop request, the next poll
 * reports a cancelled finish. If the provider no longer knows the process, the job ends and an
 * error is shown on the UI thread.
 */
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud.Memory;
using NaviModel.ProjectTree;
using PhotogrammetryClient;
using PhotogrammetryUtils.NodeAliceVision;
using SLAMBridge;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Grpc.Core;
using PhotogrammetryUtils;
using NaviModel.Photogrammetry.Instruments;
using SelroNor;
using System.Windows.Forms;
namespace NaviModel.Photogrammetry
{//reconnect class
    public class ReconnectClientSFM : PhotogrammetryProcess
    {
        Connectable context;
        bool isFinished;
        string providerName;
        string processId;
        public ReconnectClientSFM(Connectable context, string providerName, string processId)
        {
            this.context = context;
            this.providerName = providerName;
            this.processId = processId;
        }
        public void GetProcessStatus(PhotogrammetryStatusMonitor monitor)
        {
            // Makes sure the provider exists, since a project can be loaded before the provider is
            // installed; a repeated name only refreshes its cache. This runs before the isFinished
            // check, so even a cancelled placeholder contacts the provider on each poll. If the
            // server constructor throws, the exception leaves this method.
            PhotogrammetryProviderManager.Instance.InstallNewProvider(providerName);
            var provider = PhotogrammetryProviderManager.Instance.GetProvider(providerName);
            // Once stopped, the monitor is told the job finished and the lookup below is skipped.
            if (isFinished)
            {
                monitor.SetStatus("Cancelled");
                monitor.Finished(new Dictionary<string, string>());
                return;
            }
            if (provider != null)
            {
                // Null means the provider has no process with this id (for a server, hasProcess
                // returned false); the job then finishes with an empty result.
                var process = provider.GetProcessSFM(processId);
                if (process == null)
                {
                    // Queued with BeginInvoke, so this poll does not wait for the dialog to close.
                    GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("Photogrammetry cache was cleared on server. You need to restart photogrammetry", "Server failure"));                    
                    monitor.Finished(new Dictionary<string, string>());
                }
                else context.SetProcesss(process);
            }
            else
                monitor.SetStatus("Attempt reconnect to server");
        }
        /// <summary>
        /// Writes the keys SerializeSFM reads on load, so a project saved while still reconnecting
        /// reloads into an equivalent placeholder.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref processId, "processId", "");
            ser.SerializeString(ref providerName, "provider", "");
        }
        public void Start(progressCallback cb)
        {
            //nothing to start
        }
        /// <summary>
        /// Both stop calls only set the flag; the effect appears on the next GetProcessStatus.
        /// </summary>
        public void StopAll()
        {
            isFinished = true;
        }

        public void StopSfMAndProceed()
        {
            isFinished = true;
        }
    };
    /// <summary>
    /// Dense counterpart of ReconnectClientSFM, with the same polling, stopping and saving, but
    /// using GetProcessDense.
    /// </summary>
    public class ReconnectClientDense : PhotogrammetryProcessDense
    {
        ConnectableDense context;
        bool isFinished;
        string providerName;
        string processId;
        public ReconnectClientDense(ConnectableDense context, string providerName, string processId)
        {
            this.context = context;
            this.providerName = providerName;
            this.processId = processId;
        }
        public void GetProcessStatus(DenseStatusMonitor monitor)
        {
            PhotogrammetryProviderManager.Instance.InstallNewProvider(providerName);
            var provider = PhotogrammetryProviderManager.Instance.GetProvider(providerName);
            if (isFinished)
            {
                monitor.SetStatus("Cancelled");
                monitor.Finished(new Dictionary<string,string>());
                return;
            }
            if (provider != null)
            {
                var process = provider.GetProcessDense(processId);
                if (process == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("Photogrammetry cache was cleared on server. You need to restart photogrammetry", "Server failure"));
                    monitor.Finished(new Dictionary<string, string>());
                }
                else context.SetProcesss(process);
            }
            else
                monitor.SetStatus("Attempt reconnect to server");
        }
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref processId, "processId", "");
            ser.SerializeString(ref providerName, "provider", "");
        }
        public void Start(progressCallback cb)
        {
            //nothing to start
        }
        public void StopAll()
        {
            isFinished = true;
        }

        public void StopSfMAndProceed()
        {
            isFinished = true;
        }
    };
}
