/*
 * Shows a camera's system status and lets the user download its diagnostic logs. isConnected
 * starts false and becomes true on the first SystemStatusUpdated event from the current monitor;
 * until then only an error line is drawn. Swapping the monitor moves the event subscription and
 * resets isConnected. Any change of that flag rebuilds the form. Once connected, each pass shows
 * the serial number, IP addresses, housing pressure and temperature, product type and version,
 * disk usage and the log download controls.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.Photogrammetry.LogDownloader;
using Alvetro.Utils;
using System;
using System.Linq;
using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.UI_Components
{
    class VSLAMSystemStatusForm : Host
    {
        private ISystemStatusMonitor systemStatusMonitor;
        private readonly ILogDownloader logFetcher;
        /// <summary>
        /// Set by the event handler and read on every draw.
        /// </summary>
        private bool isConnected;

        public VSLAMSystemStatusForm(ISystemStatusMonitor systemStatusMonitor, ILogDownloader logFetcher)
        {
            isConnected = false;
            this.logFetcher = logFetcher;
            this.systemStatusMonitor = systemStatusMonitor;
            systemStatusMonitor.SystemStatusUpdated += SystemStatusMonitor_SystemStatusUpdated;
        }

        public void SetSystemStatusMonitor(ISystemStatusMonitor systemStatusMonitor)
        {
            isConnected = false;
            // Detaches from the old monitor first, so its events no longer mark this form as
            // connected.
            this.systemStatusMonitor.SystemStatusUpdated -= SystemStatusMonitor_SystemStatusUpdated;
            this.systemStatusMonitor = systemStatusMonitor;
            systemStatusMonitor.SystemStatusUpdated += SystemStatusMonitor_SystemStatusUpdated;
        }

        /// <summary>
        /// Detaches from whichever monitor is current when the form is finalized.
        /// </summary>
        ~VSLAMSystemStatusForm()
        {
            systemStatusMonitor.SystemStatusUpdated -= SystemStatusMonitor_SystemStatusUpdated;
        }

        public void ExposeGui(Handler handler)
        {
            // A change in isConnected renews the form and returns at once; the new content is
            // drawn on the next pass.
            if (global::Alvetro.Common.Utils.DirtyCheck.begin(this, "connect_state").add(isConnected).isDirty())
            {
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
                return;
            }

            if (!isConnected)
            {
                handler.String("Error Message", "No Camera Activated");
                return;
            }

            ShowSerialNumber(handler);
            ShowIpAddress(handler);
            ShowHousingPressure(handler);
            ShowCameraVersion(handler);
            ShowDiskUsage(handler);
            ExposeLogFetcher(handler);
        }

        private void SystemStatusMonitor_SystemStatusUpdated(object sender, EventArgs e)
        {
            isConnected = true;
        }

        private void ShowSerialNumber(Handler handler)
        {
            string serialNumber = systemStatusMonitor.SerialNumber;
            handler.String("Serial Number", serialNumber);
        }

        private void ShowDiskUsage(Handler handler)
        {
            int diskUsagePercent = systemStatusMonitor.DiskUsagePercent;
            handler.Int("Disk Usage", ref diskUsagePercent, "%", 1, "", false);
        }

        private void ShowHousingPressure(Handler handler)
        {
            double housingPressure = systemStatusMonitor.HousingPressure;
            double housingTemperature = systemStatusMonitor.HousingTemperature;
            handler.Double("Housing Pressure", ref housingPressure, "PSI", 1, "", false);
            handler.Double("Housing Temperature", ref housingTemperature, "°C", 1, "", false);
        }

        private void ShowIpAddress(Handler handler)
        {
            // Addresses are numbered from 1, in the order the monitor returns them.
            int index = 1;
            foreach (string ip in systemStatusMonitor.IpAddresses)
            {
                handler.String($"IP Address {index}", ip);
                ++index;
            }
        }

        private void ShowCameraVersion(Handler handler)
        {
            ProductType productType = systemStatusMonitor.ProductType;
            string cameraVersion = systemStatusMonitor.CameraVersion;
            string formattedProductType = string.Empty;
            switch (productType)
            {
                case ProductType.DISCOVERY_STEREO:
                    formattedProductType = "Discovery Stereo";
                    break;
                case ProductType.DISCOVERY_MONO:
                    formattedProductType = "Discovery Mono";
                    break;
                // UNKNOWN, and any value not listed, shows an empty product type.
                case ProductType.UNKNOWN:
                    formattedProductType = "";
                    break;
                default:
                    formattedProductType = "";
                    break;
            }
            handler.String("Product Type", formattedProductType);
            handler.String("Camera Version", cameraVersion);
        }

        private void ExposeLogFetcher(Handler handler)
        {
            handler.LabelHeader("Logs");
            handler.Buttons("LogFetcherButton", new[] { "Download Diagnostic Logs", "Cancel" }, OnLogFetcherButtonClicked);
            // Progress is read as a fraction and truncated to a whole percent; for example, 0.456
            // shows as 45%.
            handler.Label("Progress", string.Format("{0}%", (int)(100 * logFetcher.GetProgress())));
            // Shows an empty label when FriendlyName returns null.
            handler.Label("State", logFetcher.GetState().FriendlyName() ?? "");
        }

        private void OnLogFetcherButtonClicked(int buttonIndex)
        {
            switch (buttonIndex)
            {
                case 0:
                    // No second download is started while one is in progress.
                    if (logFetcher.GetState() == LogDownloaderState.DownloadingInProgress)
                    {
                        break;
                    }
                    var destinationFolderPath = EFile.openFolderDialog();
                    // A null path means no folder was chosen, so nothing starts.
                    if (destinationFolderPath == null)
                    {
                        break;
                    }

                    // Logs come from the first listed address; if there is none, null is passed.
                    var cameraIpAddress = systemStatusMonitor.IpAddresses.FirstOrDefault();

                    logFetcher.Download(destinationFolderPath, cameraIpAddress);
                    break;
                case 1:
                    // Cancel is sent whatever the current state is.
                    logFetcher.Cancel();
                    break;
            }
        }
    }
}
