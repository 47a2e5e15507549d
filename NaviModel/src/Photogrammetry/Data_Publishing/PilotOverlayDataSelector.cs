using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NaviModel.Photogrammetry.AttitudeDataProvider;
using NaviModel.Photogrammetry.NavDataProvider;
using LiveData = IDL.ALVETRO.VSLAM.LiveData;


namespace NaviModel.Photogrammetry.Data_Publishing
{
    /// <summary> This class takes in INavDataProvider and IAttitudeDataProviders with priroty doles out the highest
    /// priority provider that has received data since the start of the scanning session. This is useful for when
    /// you have/potentially have multiple sources of nav/attitude data. This class will then provide the LiveContent
    /// the most appropriate data source to be viewing. </summary> 
    internal class PilotOverlayDataSelector : IAttitudeDataProvider, INavDataProvider, IDisposable
    {
        /// <summary>
        /// Dictionary of attitude data providers, where the key is the priority of the provider.
        /// These are collected to give the backbone's time history a source of data.
        /// </summary>
        private readonly Dictionary<int, IAttitudeDataProvider> attitudeDataProviders = new Dictionary<int, IAttitudeDataProvider>();
        /// <summary>
        /// Dictionary of nav data providers, where the key is the priority of the provider.
        /// These are collected to give the backbone's time history a source of data.
        /// </summary>
        private readonly Dictionary<int, INavDataProvider> navDataProviders = new Dictionary<int, INavDataProvider>();
        /// <summary>
        /// The provider with the highest priority that has been collected to give the backbone's time history a
        /// continuous source feed. If this provider stops receiving data, it will fall back to the next highest priority.
        /// </summary>
        private IAttitudeDataProvider highestPriorityAttitudeProvider;
        /// <summary>
        /// The provider with the highest priority that has been collected to give the backbone's time history a
        /// continuous source feed. If this provider stops receiving data, it will fall back to the next highest priority.
        /// </summary>
        private INavDataProvider highestPriorityNavProvider;
        /// <summary>
        /// Whether the the provder selection is ongoing.
        /// </summary>
        private bool isSelecting;
        /// <summary>
        /// The most recent data received from the highest priority nav data provider.
        /// </summary>
        private DateTime latestDataReceived = DateTime.MinValue;
        /// <summary>
        /// Event raised when new nav data is received from the highest priority nav data provider.
        /// </summary>
        public event EventHandler NavDataUpdated;
        /// <summary>
        /// Event raised when new attitude data is received from the highest priority attitude data provider.
        /// </summary>
        public event EventHandler AttitudeDataUpdated;

        /// <summary>
        /// Constructor for the PilotOverlayDataSelector class.
        /// </summary>
        public PilotOverlayDataSelector()
        {
            // The loop runs for the whole life of the instance until Dispose clears the flag; the
            // constructor returns at once and the selected providers stay null until the first
            // pass completes.
            Task.Run(PrioritySelector);     // Start the priority selector in a separate task
        }
        /// <summary>
        /// Adds a nav data provider source with the attached priority.
        /// </summary>
        /// <param name="attitudeDataProvider">The attitude data provider we wish to add</param>
        /// <param name="priority">The priority to attitude the source with</param>
        /// <exception cref="ArgumentException"></exception>
        public void AddAttitudeProvider(IAttitudeDataProvider attitudeDataProvider, int priority)
        {
            // Priorities must be unique per kind; a duplicate throws rather than silently
            // replacing the earlier provider.
            if (this.attitudeDataProviders.ContainsKey(priority))
                throw new ArgumentException($"An attitude data provider with priority {priority} already exists.");

            // Providers added after construction are picked up on the next selection pass, since
            // the loop copies the keys each time.
            this.attitudeDataProviders[priority] = attitudeDataProvider;
        }

        /// <summary>
        /// Adds a nav data provider source with the attached priority.
        /// </summary>
        /// <param name="navDataProvider">The nav data provider we wish to add</param>
        /// <param name="priority">The priority to attitude the source with</param>
        /// <exception cref="ArgumentException"></exception>
        public void AddNavProvider(INavDataProvider navDataProvider, int priority)
        {
            if (this.navDataProviders.ContainsKey(priority))
                throw new ArgumentException($"A nav data provider with priority {priority} already exists.");
            this.navDataProviders[priority] = navDataProvider;
        }

        /// <summary>
        /// Continuously checks for the highest priority nav data that has been successfully collected since the
        /// start of the scanning session.
        /// </summary>
        private void PrioritySelector()
        {
            // The flag is set inside the task, so a Dispose that runs before the task starts is
            // overwritten and the loop keeps going.
            isSelecting = true;

            while (isSelecting)
            {
                // Both selections are re-evaluated every pass, so a provider that falls silent for
                // 10 seconds loses its place to the next lower key that is still live.
                highestPriorityAttitudeProvider = SelectAttitudeProvider(10);
                highestPriorityNavProvider = SelectNavProvider(10);

                // With a 500 ms pause, a failover takes at most about 10.5 seconds after the last
                // sample from the dropped source.
                System.Threading.Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Selects the highest priority attitude provider that has received data within the specified timeout.
        /// </summary>
        /// <param name="timeoutSeconds">The maximum number of seconds to consider a provider as having
        /// received recent data.</param>
        /// <returns>The highest priority attitude data provider that has received data within the specified timeout,
        /// or null if none are found.</returns>
        private IAttitudeDataProvider SelectAttitudeProvider(int timeoutSeconds)
        {
            // The keys are copied and sorted ascending, so the lowest number is the highest
            // priority; for keys 1 and 2, key 1 wins whenever it is live.
            List<int> selectorKeys = new List<int>(attitudeDataProviders.Keys);
            selectorKeys.Sort();

            foreach (int priority in selectorKeys)
            {
                IAttitudeDataProvider selector = attitudeDataProviders[priority];

                // A provider that has never received data reports DateTime.MinValue and is skipped
                // outright.
                if(selector.GetLatestDataReceived() == DateTime.MinValue)     // Only include sources we've received data from recently
                    continue;

                // Uses local time on both sides; a provider stamped with a different clock basis
                // would compare wrongly.
                if ((DateTime.Now - selector.GetLatestDataReceived()).TotalSeconds < timeoutSeconds)
                {
                    // The handler is detached from the previous choice before attaching to the new
                    // one, so events are forwarded from only one source at a time.
                    if(highestPriorityAttitudeProvider != null)
                        highestPriorityAttitudeProvider.AttitudeDataUpdated -= AttitudeProvider_AttitudeDataUpdated;
                    // This runs on every pass even when the same provider is chosen again; the
                    // preceding removal keeps the subscription count at one.
                    selector.AttitudeDataUpdated += AttitudeProvider_AttitudeDataUpdated;
                    return selector;
                }
            }

            // When no source is live, the getters fall back to NaN and the previous provider has
            // its handler detached.
            if (highestPriorityAttitudeProvider != null)
                highestPriorityAttitudeProvider.AttitudeDataUpdated -= AttitudeProvider_AttitudeDataUpdated;
            return null;
        }

        /// <summary>
        /// Event handler for when the attitude data is updated from the highest priority attitude data provider.
        /// </summary>
        private void AttitudeProvider_AttitudeDataUpdated(object sender, EventArgs e)
        {
            // This timestamp is shared by attitude and nav events, so either kind of update counts
            // as fresh data for the selector.
            latestDataReceived = DateTime.Now;
            // Pass event along
            AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Selects the highest priority nav data provider that has received data within the specified timeout.
        /// </summary>
        /// <param name="timeoutSeconds">The maximum number of seconds to consider a provider as having
        /// received recent data.</param>
        /// <returns>The highest priority nav data provider that has received data within the specified timeout,
        /// or null if none are found.</returns>
        private INavDataProvider SelectNavProvider(int timeoutSeconds)
        {
            // Mirrors the attitude selection, with ascending keys meaning higher priority.
            List<int> selectorKeys = new List<int>(navDataProviders.Keys);
            selectorKeys.Sort();

            foreach (int priority in selectorKeys)
            {
                INavDataProvider selector = navDataProviders[priority];

                if (selector.GetLatestDataReceived() == DateTime.MinValue)     // Only include sources we've received data from recently
                    continue;

                if ((DateTime.Now - selector.GetLatestDataReceived()).TotalSeconds < timeoutSeconds)
                {
                    // Detaching before attaching prevents duplicate forwarding when the same nav
                    // provider is selected repeatedly.
                    if (highestPriorityNavProvider != null)
                        highestPriorityNavProvider.NavDataUpdated -= NavProvider_NavDataUpdated;
                    selector.NavDataUpdated += NavProvider_NavDataUpdated;
                    return selector;
                }
            }

            if (highestPriorityNavProvider != null)
                highestPriorityNavProvider.NavDataUpdated -= NavProvider_NavDataUpdated;
            return null;
        }
        /// <summary>
        /// Event handler for when the nav data is updated from the highest priority nav data provider.
        /// </summary>
        private void NavProvider_NavDataUpdated(object sender, EventArgs e)
        {
            // Shares the timestamp with the attitude path, as noted above.
            latestDataReceived = DateTime.Now;
            // Pass event along
            NavDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the altitude from the highest priority nav data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetAltitude() { return highestPriorityNavProvider?.GetAltitude() ?? double.NaN; }
        /// <summary>
        /// Gets the latitude from the highest priority nav data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetLatitude() { return highestPriorityNavProvider?.GetLatitude() ?? double.NaN; }
        /// <summary>
        /// Gets the longitude from the highest priority nav data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetLongitude() { return highestPriorityNavProvider?.GetLongitude() ?? double.NaN; }
        /// <summary>
        /// Gets the status of the highest priority nav data provider.
        /// </summary>
        public NavDataStatus GetStatus() { return highestPriorityNavProvider?.GetStatus() ?? NavDataStatus.NotSet; }
        /// <summary>
        /// Gets the depth from the highest priority nav data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetDepth() { return highestPriorityNavProvider?.GetDepth() ?? double.NaN; }
        /// <summary>
        /// Gets the attitude data provider from the highest priority nav data provider.
        /// If no provider is available, returns null.
        /// </summary>
        /// <returns>The attitude data provider of the highest priority nav data provider,
        /// or null if none is available.</returns>
        public IAttitudeDataProvider AttitudeProvider() { return highestPriorityNavProvider?.AttitudeProvider() ?? null; }
        /// <summary>
        /// Gets the heading from the highest priority attitude data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetHeading() { return highestPriorityAttitudeProvider?.GetHeading() ?? double.NaN; }
        /// <summary>
        /// Gets the pitch from the highest priority attitude data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetPitch() { return highestPriorityAttitudeProvider?.GetPitch() ?? double.NaN; }
        /// <summary>
        /// Gets the roll from the highest priority attitude data provider.
        /// If no provider is available, returns NaN.
        /// </summary>
        public double GetRoll() { return highestPriorityAttitudeProvider?.GetRoll() ?? double.NaN; }
        /// <summary>
        /// Gets the latest data received timestamp.
        /// </summary>
        /// <returns>The DateTime of the latest data received, or DateTime.MinValue if no data has been received
        /// from any provider.</returns>
        public DateTime GetLatestDataReceived() { return latestDataReceived; }
        /// <summary>
        /// Disposes of the PilotOverlayDataSelector, stopping the priority selection task.
        /// </summary>
        public void Dispose() { isSelecting = false; }
    }
}
