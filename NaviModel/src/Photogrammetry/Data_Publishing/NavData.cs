/*
 * Immutable value that pairs a depth with an altitude reading, both fixed at construction.
 */
namespace NaviModel.Photogrammetry.Data_Publishing
{
    internal struct NavData
    {
        public double Depth { get; }
        public double Altitude { get; }

        public NavData(double depth, double altitude)
        {
            Depth = depth;
            Altitude = altitude;
        }
    }
}
