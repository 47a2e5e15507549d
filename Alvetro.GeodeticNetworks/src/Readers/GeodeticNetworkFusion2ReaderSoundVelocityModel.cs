namespace Alvetro.GeodeticNetworks.Readers
{
    /// <summary>
    /// Holds one constant sound velocity taken from the export, with no depth profile.
    /// </summary>
    public class GeodeticNetworkFusion2ReaderSoundVelocityModel : IGeodeticNetworkSoundVelocityModel
    {
        double soundVelocity_mps = double.NaN;

        /// <summary>
        /// Creates an instance of the <see cref="IGeodeticNetworkSoundVelocityModel"/> using the Fusion 2 xml file source.
        /// </summary>
        public GeodeticNetworkFusion2ReaderSoundVelocityModel(double soundVelocity_mps)
        {
            // Stored without checks; NaN is passed through unchanged.
            this.soundVelocity_mps = soundVelocity_mps;
        }

        public double SoundVelocity_mps => soundVelocity_mps;
    }
}
