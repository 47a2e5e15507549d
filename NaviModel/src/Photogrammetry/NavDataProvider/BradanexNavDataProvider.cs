/*
 * Adapts a Bradanex API instance into a navigation data provider by registering callbacks that
 * cache the latest navigation record and system status. Each navigation callback stores the
 * record, stamps the local receive time and raises NavDataUpdated. Status callbacks only replace
 * the cached status and raise nothing. The getters read from the cached copies, so they return
 * whatever arrived last. Dispose must be called to unregister both callbacks from the API
 * instance.
 */
using System;
using NaviModel.Photogrammetry.AttitudeDataProvider;
using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    public class BradanexNavDataProvider : INavDataProvider, IDisposable
    {
        private readonly IAttitudeDataProvider attitudeProvider;
        private readonly IBradanexApiInstance bradanexApiInstance;
        private SystemStatus latestReceivedSystemStatus;
        private NavData latestReceivedNavData;

        /// <summary>
        /// Stays at DateTime.MinValue until the first navigation record arrives, which lets callers
        /// tell that no data has been received yet.
        /// </summary>
        private DateTime latestDataReceived = DateTime.MinValue;

        public BradanexNavDataProvider(IBradanexApiInstance bradanexApiInstance)
        {
            if (bradanexApiInstance == null)
            {
                throw new ArgumentNullException(nameof(bradanexApiInstance), "Bradanex API instance cannot be null.");
            }

            this.bradanexApiInstance = bradanexApiInstance;

            attitudeProvider = new BradanexAttitudeDataProvider(bradanexApiInstance);
            bradanexApiInstance.SetCallback<NavData>(BradanexCallbackTypes.NavDataCallback, OnNavDataReceived);
            bradanexApiInstance.SetCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, OnSystemStatusReceived);
        }

        public void Dispose()
        {
            bradanexApiInstance.RemoveCallback<NavData>(BradanexCallbackTypes.NavDataCallback, OnNavDataReceived);
            bradanexApiInstance.RemoveCallback<SystemStatus>(BradanexCallbackTypes.SystemStatusCallback, OnSystemStatusReceived);
        }

        public event EventHandler NavDataUpdated;

        public NavDataStatus GetStatus()
        {
            // Casts the parser status number from the last status record straight to
            // NavDataStatus, so the enum values must line up with the device's status codes.
            return (NavDataStatus)latestReceivedSystemStatus.nav_parser_status;
        }

        public DateTime GetTimeStamp()
        {
            // Returns the current local clock time, not the time the last record was received;
            // GetLatestDataReceived gives that instead.
            return DateTime.Now;
        }

        public double GetLatitude()
        {
            return latestReceivedNavData.latitude;
        }

        public double GetLongitude()
        {
            return latestReceivedNavData.longitude;
        }

        public double GetAltitude()
        {
            return latestReceivedNavData.altitude;
        }

        public DateTime GetLatestDataReceived()
        {
            return latestDataReceived;
        }

        public IAttitudeDataProvider AttitudeProvider()
        {
            return attitudeProvider;
        }

        public double GetDepth()
        {
            return latestReceivedNavData.depth;
        }

        private void OnNavDataReceived(NavData data)
        {
            latestReceivedNavData = data;
            latestDataReceived = DateTime.Now;
            NavDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnSystemStatusReceived(SystemStatus data)
        {
            latestReceivedSystemStatus = data;
        }
    }
}
