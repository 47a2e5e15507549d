using System.Windows;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// This class exists only while waiting for another method of retrieving and communicating the statues of the light on the hexapod, with the BradanexReader.
    /// </summary>
    internal class BradanexDiscoveryLight
    {
        /// <summary>
        /// The numeric values 0, 1 and 2 follow declaration order and are what the int overload of
        /// SetStatus is cast against.
        /// </summary>
        public enum LightStatus
        {
            OFF,
            Strobing,
            Continuous
        }

        /// <summary>
        /// Any status other than OFF counts as on.
        /// </summary>
        public bool LightOn => lightStatus == LightStatus.Strobing || lightStatus == LightStatus.Continuous;

        private LightStatus lightStatus;

        public BradanexDiscoveryLight()
        {
            lightStatus = LightStatus.OFF;
        }

        /// <summary>
        /// The cast does not check range, so an int outside 0 to 2 is stored as an unnamed status
        /// that LightOn treats as off.
        /// </summary>
        public void SetStatus(int lightStatus)
        {
            SetStatus((LightStatus)lightStatus);
        }

        public void SetStatus(LightStatus lightStatus)
        {
            this.lightStatus = lightStatus;
        }

    }
}
