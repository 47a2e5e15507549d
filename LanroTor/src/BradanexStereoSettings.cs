/*
 * Holds fixed lower and upper limits for stereo camera settings: frame rate, exposure, gain, and
 * the onboard and local saving rates.
 */
namespace LanroTor
{
    public static class BradanexStereoSettings
    {
        public const int FrameRateMax = 30;
        public const int FrameRateMin = 1;
        /// <summary>
        /// Exposure limits are floats, while the other settings are limited to whole numbers.
        /// </summary>
        public const float ExposureMax = 30f;
        public const float ExposureMin = 0.2f;
        public const int GainMax = 20;
        public const int GainMin = 1;
        public const int OnboardSavingRateMax = 5;
        public const int OnboardSavingRateMin = 0;
        public const int LocalSavingRateMax = 10;
        public const int LocalSavingRateMin = 0;
    }
}
