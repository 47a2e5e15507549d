/*
 * Republishes a navigation provider's altitude and depth as live-data messages on two DDS topics
 * under the given prefix. Attitude goes out through an AttitudePublisher on a topic named after
 * the machine rather than the prefix. Each NavDataUpdated event sends one altitude and one depth
 * message, both read from the provider at that moment. Dispose unhooks the event first and then
 * disposes the three publishers.
 */
using System;
using EMWCore.Interfaces;
using NaviModel.Photogrammetry.AttitudeDataProvider;
using NaviModel.Photogrammetry.DDS_Utility;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    public class NavDataPublisher : IDisposable
    {
        private readonly AttitudePublisher attitudePublisher;
        private readonly IDDSPublisher<IDL.ALVETRO.VSLAM.LiveData> altitudePublisher;
        private readonly IDDSPublisher<IDL.ALVETRO.VSLAM.LiveData> depthPublisher;
        private readonly INavDataProvider navDataProvider;

        public NavDataPublisher(INavDataProvider navDataProvider, string topicNamePrefix)
        {
            IDDSNode node = EDDS.DDSParticipantSingleton.Instance;

            altitudePublisher = node.CreatePublisher<IDL.ALVETRO.VSLAM.LiveData>(topicNamePrefix + "/Altitude");
            depthPublisher = node.CreatePublisher<IDL.ALVETRO.VSLAM.LiveData>(topicNamePrefix + "/Depth");

            this.navDataProvider = navDataProvider;
            this.navDataProvider.NavDataUpdated += NavDataProvider_NavDataUpdated;

            string machineName = Environment.MachineName;

            // Topic is the machine name plus "/NavAttitude", matching the name NavDataSubscriber
            // listens on.
            attitudePublisher = new AttitudePublisher(navDataProvider.AttitudeProvider(),
                machineName + "/NavAttitude");
        }

        private void NavDataProvider_NavDataUpdated(object sender, EventArgs e)
        {
            var altitude = DDSUtility.CreateLiveData(navDataProvider.GetAltitude(), "INS Altitude", "Data");
            // The provider's depth sign is flipped here; for example a provider depth of -12.5
            // goes out as 12.5.
            var depth = DDSUtility.CreateLiveData(-navDataProvider.GetDepth(),
                "INS Depth", "Data"); // Negated for it to be positive downwards

            altitudePublisher.Publish(ref altitude);
            depthPublisher.Publish(ref depth);
        }

        public void Dispose()
        {
            if (navDataProvider != null)
            {
                navDataProvider.NavDataUpdated -= NavDataProvider_NavDataUpdated;
            }

            attitudePublisher?.Dispose();
            ((IDisposable)altitudePublisher)?.Dispose();
            ((IDisposable)depthPublisher)?.Dispose();
        }
    }
}
