/*
 * Holds the topic-name prefixes for attitude and nav data publishing, and a helper that packs one
 * numeric reading with its name and category into a LiveData message.
 */
using IDL.ALVETRO.VSLAM;

namespace NaviModel.Photogrammetry.DDS_Utility
{
    internal static class DDSUtility
    {
        public const string VSLAMAttitudeDataTopicPrefix = "VSLAMAttitude";
        public const string NavAttitudeDataTopicPrefix = "NavAttitude";
        /// <summary>
        /// The camera instrument puts the machine name and a slash in front of this prefix, so host
        /// PC1 gives the topic "PC1/NavData".
        /// </summary>
        public const string NavDataTopicPrefix = "NavData";

        public static LiveData CreateLiveData(double value, string name, string category)
        {
            LiveData liveData = new LiveData();
            liveData.name(name);
            liveData.category(category);
            liveData.data().number(value);
            return liveData;
        }
    }
}
