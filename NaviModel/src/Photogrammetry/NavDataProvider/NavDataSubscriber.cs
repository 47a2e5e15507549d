/*
 * Acts as a navigation provider fed from DDS topics instead of a device. It subscribes to the
 * Altitude and Depth live-data topics under a prefix, the same names NavDataPublisher writes, and
 * to attitude on the machine-named "/NavAttitude" topic. Each incoming altitude or depth message
 * overwrites its field, stamps the receive time and raises NavDataUpdated, so one round from a
 * publisher produces two events. Latitude and longitude are not carried and read as NaN, and
 * status is always NotSet.
 */
using System;
using EMWCore.Interfaces;
using NaviModel.Photogrammetry.AttitudeDataProvider;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    // NavDataProvider that listens to messages on the given topic namePrefix
    internal class NavDataSubscriber : INavDataProvider, IDisposable
    {
        private readonly IDDSSubscriber<IDL.ALVETRO.VSLAM.LiveData> altitudeSubscriber;
        private readonly IDDSSubscriber<IDL.ALVETRO.VSLAM.LiveData> depthSubscriber;
        private readonly AttitudeSubscriber attitudeSubscriber;

        public event EventHandler NavDataUpdated;

        private double altitude;
        /// <summary>
        /// Depth values from NavDataPublisher arrive already negated, positive downwards, and are
        /// stored as received.
        /// </summary>
        private double depth;

        /// <summary>
        /// MinValue until the first altitude or depth message arrives.
        /// </summary>
        private DateTime latestDataReceived = DateTime.MinValue;

        public NavDataSubscriber(string topicNamePrefix)
        {
            IDDSNode node = EDDS.DDSParticipantSingleton.Instance;
            string machineName = Environment.MachineName;

            altitudeSubscriber = node.CreateSubscriber<IDL.ALVETRO.VSLAM.LiveData>(topicNamePrefix + "/Altitude");
            altitudeSubscriber.DataAvailable += AltitudeSubscriber_DataAvailable;
            altitudeSubscriber.StartListening();

            depthSubscriber = node.CreateSubscriber<IDL.ALVETRO.VSLAM.LiveData>(topicNamePrefix + "/Depth");
            depthSubscriber.DataAvailable += DepthSubscriber_DataAvailable;
            depthSubscriber.StartListening();

            // The attitude topic depends only on this machine's name, so it ignores
            // topicNamePrefix and pairs with a publisher running on the same machine.
            attitudeSubscriber = new AttitudeSubscriber(machineName + "/NavAttitude");
        }

        private void DepthSubscriber_DataAvailable(IDL.ALVETRO.VSLAM.LiveData data)
        {
            depth = data.data().number();
            UpdateLatestDataReceivedTime();
            NavDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void AltitudeSubscriber_DataAvailable(IDL.ALVETRO.VSLAM.LiveData data)
        {
            altitude = data.data().number();
            UpdateLatestDataReceivedTime();
            NavDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateLatestDataReceivedTime()
        {
            latestDataReceived = DateTime.Now;
        }

        public IAttitudeDataProvider AttitudeProvider()
        {
            return attitudeSubscriber;
        }

        public double GetAltitude()
        {
            return altitude;
        }

        public double GetDepth()
        {
            return depth;
        }

        public DateTime GetLatestDataReceived()
        {
            return latestDataReceived;
        }

        public double GetLatitude()
        {
            return double.NaN;
        }

        public double GetLongitude()
        {
            return double.NaN;
        }

        public NavDataStatus GetStatus()
        {
            return NavDataStatus.NotSet;
        }

        public void Dispose()
        {
            attitudeSubscriber?.Dispose();

            // Each subscriber has its handler detached before it stops listening and is disposed.
            if (altitudeSubscriber != null)
            {
                altitudeSubscriber.DataAvailable -= AltitudeSubscriber_DataAvailable;
                altitudeSubscriber.StopListening();
                ((IDisposable)altitudeSubscriber).Dispose();
            }

            if (depthSubscriber != null)
            {
                depthSubscriber.DataAvailable -= DepthSubscriber_DataAvailable;
                depthSubscriber.StopListening();
                ((IDisposable)depthSubscriber).Dispose();
            }
        }
    }
}
