/*
 * Wraps one constant sound velocity in metres per second; the constructor replaces the NaN
 * initializer with its argument.
 */
namespace Alvetro.GeodeticNetworks.Readers;
public class GeodeticNetworkFusion1ReaderSoundVelocityModel : IGeodeticNetworkSoundVelocityModel
{
    double soundVelocity_mps = double.NaN;

    public GeodeticNetworkFusion1ReaderSoundVelocityModel(double soundVelocity_mps)
    {
        this.soundVelocity_mps = soundVelocity_mps;
    }

    public double SoundVelocity_mps
    {
        get
        {
            return this.soundVelocity_mps;
        }
    }
}
