/*
 * Checks whether a sound velocity in metres per second lies inclusively between 1400 and 1600.
 */
namespace NaviModel.MOVE3.Helper
{
    public class SoundVelocityHelper
    {
        public static bool SoundVelocityMpsIsValid(double soundVelocity_mps)
        {
            if (soundVelocity_mps >= 1400.0 && soundVelocity_mps <= 1600.0)
            {
                return true;
            }

            return false;
        }
    }
}
