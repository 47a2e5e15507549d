/*
 * Immutable value that holds one attitude reading as heading, pitch and roll, with all three set
 * only by the constructor.
 */
namespace NaviModel.Photogrammetry.Data_Publishing
{
    internal struct AttitudeData
    {
        public double Heading { get; }
        public double Pitch { get; }
        public double Roll { get; }

        public AttitudeData(double heading, double pitch, double roll)
        {
            Heading = heading;
            Pitch = pitch;
            Roll = roll;
        }
    }
}
