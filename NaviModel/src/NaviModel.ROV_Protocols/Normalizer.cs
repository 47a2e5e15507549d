namespace NaviModel.ROV_Protocols
{
    /// <summary>Rescales a value from one range to another (e.g. a light's PWM range to percent).</summary>
    internal static class Normalizer
    {
        /// <summary>
        /// Maps value linearly from fromMin..fromMax onto toMin..toMax; for example 50 in 0..100 gives
        /// 1500 in 1100..1900. Values outside the range map outside it.
        /// </summary>
        public static double Normalize(double value, double fromMin, double fromMax, double toMin, double toMax)
        {
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }
    }
}
