/*
 * Read-only view of a device's reported status, with an update event; BradanexSystemStatusMonitor
 * raises it only for system-status messages.
 */
using System;
using System.Collections.Generic;
using JalriNor.Api;

namespace LanroTor
{
    public interface ISystemStatusMonitor
    {
        event EventHandler SystemStatusUpdated;
        string SerialNumber { get; }
        List<string> IpAddresses { get; }
        double HousingTemperature { get; }
        double HousingPressure { get; }
        int DiskUsagePercent { get; }
        string CameraVersion { get; }
        ProductType ProductType { get; }
    }
}
