/*
 * Keeps the latest status reported by one IBradanexApiInstance and exposes it as read-only
 * properties. The constructor registers a system-status handler and an MCU-status handler on that
 * instance, and the finalizer removes them. A system-status message replaces serial, addresses,
 * disk usage, product type and version and then raises SystemStatusUpdated. An MCU-status message
 * changes only the housing readings.
 */
using System;
using System.Collections.Generic;
using JalriNor.Api;

namespace LanroTor
{
    public class BradanexSystemStatusMonitor : ISystemStatusMonitor
    {
        private readonly IBradanexApiInstance bradanexApiInstance;

        public event EventHandler SystemStatusUpdated;

        public string SerialNumber { get; private set; } = string.Empty;
        public List<string> IpAddresses { get; private set; } = new List<string>();
        public double HousingTemperature { get; private set; }
        public double HousingPressure { get; private set; }
        public int DiskUsagePercent { get; private set; }
        public ProductType ProductType { get; private set; }
        public string CameraVersion { get; private set; } = string.Empty;

        /// <summary>
        /// Handlers are registered before the constructor returns, so updates can arrive as soon as
        /// the object exists.
        /// </summary>
        public BradanexSystemStatusMonitor(IBradanexApiInstance bradanexApiInstance)
        {
            this.bradanexApiInstance = bradanexApiInstance;
            SetCallbacks(bradanexApiInstance);
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the handlers stay
        /// registered until then.
        /// </summary>
        ~BradanexSystemStatusMonitor()
        {
            RemoveCallbacks(bradanexApiInstance);
        }

        private void SetCallbacks(IBradanexApiInstance bradanexApiInstance)
        {
            // The SystemStatus kind is routed to HeartBeatCallback, so each system-status message
            // refreshes the properties.
            bradanexApiInstance.SetCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, HeartBeatCallback);
            bradanexApiInstance.SetCallback<MCUStatus>(BradanexCallbackTypes.MCUStatusCallback, MCUStatusCallback);
        }

        private void RemoveCallbacks(IBradanexApiInstance bradanexApiInstance)
        {
            if (bradanexApiInstance != null)
            {
                bradanexApiInstance.RemoveCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, HeartBeatCallback);
            }

            if (bradanexApiInstance != null)
            {
                bradanexApiInstance.RemoveCallback<MCUStatus>(BradanexCallbackTypes.MCUStatusCallback, MCUStatusCallback);
            }
        }

        private void HeartBeatCallback(SystemStatus systemStatus)
        {
            SerialNumber = systemStatus.serial_id;
            // A missing address list becomes a new empty list, so IpAddresses is not null after a
            // heartbeat.
            if (systemStatus.ip_addresses == null)
            {
                IpAddresses = new List<string>();
            }
            else
            {
                IpAddresses = systemStatus.ip_addresses;
            }
            DiskUsagePercent = systemStatus.disk_usage_percent;
            ProductType = systemStatus.product_type;
            CameraVersion = systemStatus.version;

            // Raised after every field of this message is assigned, so subscribers read the new
            // values.
            SystemStatusUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises no event, so subscribers see new housing values only when they next read the
        /// properties.
        /// </summary>
        private void MCUStatusCallback(MCUStatus mcuStatus)
        {
            HousingTemperature = mcuStatus.housing_temperature;
            HousingPressure = mcuStatus.housing_pressure_psi;
        }
    }
}
