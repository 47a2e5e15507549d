using System;
using System.Linq;
using Alvetro.Utils.LiveData;
using NaviModel.Photogrammetry.AttitudeDataProvider;
using NaviModel.Photogrammetry.NavDataProvider;

namespace NaviModel.Photogrammetry.Data_Publishing
{
    // Wraps data selector that picks nav and attitude data from various sources based on priority, then takes that selected data and pushes to model.

    /// <summary> Class that manages the selection of nav and attitude data from various sources
    /// based on preset priorities. Then takes that selected data and pushes it to the model. </summary>
    public class VSLAMLiveDataPublisher : IDisposable
    {
        /// <summary>
        /// Data selector for managing nav and attitude data sources. This is valuable for when data sources
        /// may drop out or become unavailable.
        /// </summary>
        private readonly PilotOverlayDataSelector dataSelector;
        /// <summary>
        /// Subscriber for attitude data from the data selector.
        /// </summary>
        private readonly AttitudeSubscriber attitudeDataSubscriber;
        /// <summary>
        /// Subscriber for nav data from the data selector.
        /// </summary>
        private readonly NavDataSubscriber navDataSubscriber;

        /// <summary>
        /// Global singleton wrapper used to access the live data handler and push data to the model.
        /// </summary>
        private readonly IGlobalSingletonWrapper globalSingleton;
        /// <summary>
        /// The live data provider used to push data to the model. This is the provider that will be
        /// used to push data to the model's live data handler.
        /// </summary>
        private readonly ILiveDataProvider provider;

        /// <summary>
        /// VSLAMLiveDataPublisher class constructor.
        /// </summary>
        /// <param name="provider">The live data provider used to push data to the model.</param>
        /// <param name="globalSingleton">The global singleton wrapper used to access the live data handler.</param>
        public VSLAMLiveDataPublisher(ILiveDataProvider provider, IGlobalSingletonWrapper globalSingleton)
        {
            // The provider is passed with every AddData call to identify the origin of the values.
            this.provider = provider;
            this.globalSingleton = globalSingleton;

            // Creating the selector starts its background selection loop immediately.
            dataSelector = new PilotOverlayDataSelector();
            string machineName = Environment.MachineName;

            // Topic names are prefixed with this machine's name, so only data published from the
            // same host is received.
            attitudeDataSubscriber = new AttitudeSubscriber(machineName + "/VSLAMAttitude");
            navDataSubscriber = new NavDataSubscriber(machineName + "/NavData");

            // Lower numbers win: the attitude carried with nav data (key 1) is preferred, and the
            // dedicated VSLAM attitude topic (key 2) is the fallback.
            dataSelector.AddAttitudeProvider(attitudeDataSubscriber, 2);
            dataSelector.AddAttitudeProvider(navDataSubscriber.AttitudeProvider(), 1);
            dataSelector.AddNavProvider(navDataSubscriber, 1);

            // Handlers are attached last, after every provider is registered, so no event arrives
            // half-configured.
            dataSelector.AttitudeDataUpdated += DataSelector_AttitudeDataUpdated;
            dataSelector.NavDataUpdated += DataSelector_NavDataUpdated;
        }
        /// <summary>
        /// Event handler for when the attitude data is updated in the data selector.
        /// </summary>
        private void DataSelector_AttitudeDataUpdated(object sender, EventArgs e)
        {
            // Values are read back from the selector rather than the sender, so they always come
            // from the currently selected source, or are NaN if none is live.
            globalSingleton.GetLiveDataHandler().AddData(provider, dataSelector.GetHeading(), "VSLAM Heading", "Data", null);
            globalSingleton.GetLiveDataHandler().AddData(provider, dataSelector.GetPitch(), "VSLAM Pitch", "Data", null);
            globalSingleton.GetLiveDataHandler().AddData(provider, dataSelector.GetRoll(), "VSLAM Roll", "Data", null);
        }

        /// <summary>
        /// Event handler for when the nav data is updated in the data selector.
        /// </summary>
        private void DataSelector_NavDataUpdated(object sender, EventArgs e)
        {
            // Only altitude and depth are pushed; latitude and longitude are not forwarded here.
            globalSingleton.GetLiveDataHandler().AddData(provider, dataSelector.GetAltitude(), "VSLAM Altitude", "Data", null);
            globalSingleton.GetLiveDataHandler().AddData(provider, dataSelector.GetDepth(), "VSLAM Depth", "Data", null);
        }
        /// <summary>
        /// Unsubscribes from events and cleans up resources.
        /// </summary>
        public void Dispose()
        {
            if (dataSelector != null)
            {
                dataSelector.AttitudeDataUpdated -= DataSelector_AttitudeDataUpdated;
                dataSelector.NavDataUpdated -= DataSelector_NavDataUpdated;

                // Disposing the selector only stops its loop; the subscribers are disposed
                // separately below.
                dataSelector.Dispose();
            }

            attitudeDataSubscriber?.Dispose();
            navDataSubscriber?.Dispose();
        }
    }
}
