/*
 * Simulates a navigation source for replay. A one-second timer regenerates altitude, depth,
 * latitude and longitude and raises NavDataUpdated after each refresh. A shared lock guards the
 * writes to these values and the getters' reads of them. No attitude provider is supplied, so
 * callers must handle a null from AttitudeProvider.
 */
using System;
using NaviModel.Photogrammetry.AttitudeDataProvider;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    /// <summary>
    /// Used as a nav data provider during replay. Fake values are used for altitude, latitude and longitude.
    /// </summary>
    internal class ReplayNavDataProvider : INavDataProvider, IDisposable
    {
        private static readonly Random _random = new Random();

        private readonly object _lock = new object();

        public event EventHandler NavDataUpdated;

        private double _altitude;
        private double _depth;
        private double _latitude;
        private double _longitude;
        private readonly System.Threading.Timer _timer;
        private bool _disposed;

        private DateTime latestDataReceived = DateTime.MinValue;

        public ReplayNavDataProvider()
        {
            // Fills the values once before the timer starts, so getters return numbers right after
            // construction; no handler can be attached yet, so this first event reaches no one.
            UpdateValues(null);

            _timer = new System.Threading.Timer(UpdateValues, null, 1000, 1000);
        }

        private void UpdateValues(object state)
        {
            lock (_lock)
            {
                // Each value is uniform in [-100, 100): a NextDouble of 0.25 gives 0.25 * 200 -
                // 100 = -50.
                _altitude = _random.NextDouble() * 200 - 100;
                _depth = _random.NextDouble() * 200 - 100;
                _latitude = _random.NextDouble() * 200 - 100;
                _longitude = _random.NextDouble() * 200 - 100;
                latestDataReceived = DateTime.Now;
            }

            // Raised after the lock is released, so handlers that call the getters run without the
            // lock held.
            NavDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        public double GetAltitude()
        {
            lock (_lock)
            {
                return _altitude;
            }
        }

        public double GetLatitude()
        {
            lock (_lock)
            {
                return _latitude;
            }
        }

        public double GetLongitude()
        {
            lock (_lock)
            {
                return _longitude;
            }
        }

        public NavDataStatus GetStatus()
        {
            return NavDataStatus.NotSet;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _timer.Dispose();
                _disposed = true;
            }
        }

        public IAttitudeDataProvider AttitudeProvider()
        {
            return null;
        }

        public DateTime GetLatestDataReceived()
            => latestDataReceived;

        public double GetDepth()
        {
            lock (_lock)
            {
                return _depth;
            }
        }
    }
}
