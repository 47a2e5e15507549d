using System;
using System.Linq;
using EMWCore.Interfaces;
using IDL.ALVETRO.VSLAM;
using NaviModel.Photogrammetry.DDS_Utility;

namespace NaviModel.Photogrammetry.AttitudeDataProvider
{
    /// <summary> Handles publishing attitude data provided by an attitude provder. This allows during the scanning phase to host the shared data
    /// frames</summary>
    internal class AttitudePublisher : IDisposable
    {
        /// <summary> Class constructor. Creates the roll, pitch and yaw publishers and subscribes to the attitude data provider. </summary>
        /// <param name="attitudeDataProvider">Attitude Data provider used to publish attitude data</param>
        /// <param name="topicNamePrefix">The topic name prefix to use for the publisher. This is typically the machine name.</param>
        /// <exception cref="ArgumentNullException">Thrown if the attitudeDataProvider is null</exception>
        public AttitudePublisher(IAttitudeDataProvider attitudeDataProvider, string topicNamePrefix)
        {
            // Fails immediately because the provider is dereferenced to subscribe below.
            if (attitudeDataProvider == null)
                throw new ArgumentNullException(nameof(attitudeDataProvider), "Attitude data provider cannot be null.");

            // Publishers are created on the shared process-wide DDS participant.
            IDDSNode node = EDDS.DDSParticipantSingleton.Instance;
             
            // The Roll, Pitch and Yaw suffixes match the topics AttitudeSubscriber listens to, so
            // a subscriber using the same prefix receives these values.
            rollPublisher = node.CreatePublisher<LiveData>(topicNamePrefix + "/Roll");
            pitchPublisher = node.CreatePublisher<LiveData>(topicNamePrefix + "/Pitch"); 
            yawPublisher = node.CreatePublisher<LiveData>(topicNamePrefix + "/Yaw");
             
            
            this.attitudeDataProvider = attitudeDataProvider;
            // Each provider update publishes all three values together, even if only one of them
            // changed.
            this.attitudeDataProvider.AttitudeDataUpdated += AttitudeDataProvider_NavDataUpdated;
        }

         /// <summary>
         /// Event handler for when new attitude data is received from the attitude data provider.
         /// </summary>
         private void AttitudeDataProvider_NavDataUpdated(object sender, EventArgs e)
         {
            LiveData liveRoll = DDSUtility.CreateLiveData(attitudeDataProvider.GetRoll(), "VSLAM Roll", "Data");
            LiveData livePitch = DDSUtility.CreateLiveData(attitudeDataProvider.GetPitch(), "VSLAM Pitch", "Data");
            // The heading is published on the Yaw topic.
            LiveData liveYaw = DDSUtility.CreateLiveData(attitudeDataProvider.GetHeading(), "VSLAM Yaw", "Data");

            rollPublisher.Publish(ref liveRoll);
            pitchPublisher.Publish(ref livePitch);
            yawPublisher.Publish(ref liveYaw);
         }

        /// <summary>
	    /// Unsubscribes from the attitude data provider and disposes the publisher instances.
	    /// </summary>
        public void Dispose()
         {
            if (attitudeDataProvider != null)
            {
                attitudeDataProvider.AttitudeDataUpdated -= AttitudeDataProvider_NavDataUpdated;
            }
            rollPublisher?.Dispose();
            pitchPublisher?.Dispose();
            yawPublisher?.Dispose();
         }

         /// <summary> Roll Publisher instance object</summary>
         private readonly IDDSPublisher<LiveData> rollPublisher;
         /// <summary> Pitch Publisher instance object</summary>
         private readonly IDDSPublisher<LiveData> pitchPublisher;
         /// <summary> Heading Publisher instance object</summary>
         private readonly IDDSPublisher<LiveData> yawPublisher;
         /// <summary> Attitude Data Provider instance object</summary>
         private readonly IAttitudeDataProvider attitudeDataProvider;
     }
}
