/*
 * Holds the settings for starting VSLAM: a serial number plus either a YAML file path or a camera
 * feed node. Each two-argument constructor chains to the serial-only one, so whichever of the
 * other two is not given stays null.
 */
using NaviModel.Photogrammetry.Interface;

namespace NaviModel.Photogrammetry
{
    internal class VSLAMParams
    {
        public CameraFeedViewNode CameraFeedViewNode { get; private set; }

        public string SerialNumber { get; private set; }

        public string PathToYAML { get; private set; }

        public VSLAMParams(string serialNumber, string pathToYAML) : this(serialNumber)
        {
            PathToYAML = pathToYAML;
        }

        public VSLAMParams(string serialNumber, CameraFeedViewNode cameraFeedViewNode) : this(serialNumber)
        {
            CameraFeedViewNode = cameraFeedViewNode;
        }

        public VSLAMParams(string serialNumber)
        {
            SerialNumber = serialNumber;
        }
    }
}
