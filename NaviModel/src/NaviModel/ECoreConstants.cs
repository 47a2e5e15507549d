/*
 * Holds the factor that converts centimetres to metres.
 */
namespace NaviModel
{
    /// <summary>Unit factors.</summary>
    public static class ECoreConstants
    {
        public const double centiMeter2Meter = 0.01;
    }
}
